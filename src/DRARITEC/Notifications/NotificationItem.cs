/*
 * Holds one pending notification: localization keys for its title and message, a delay, the time
 * it was created and, when built with the four-argument constructor, repeat settings. The title
 * and message are looked up through Localization.Get on each read, so they follow the current
 * language.
 */
namespace DRARITEC.Notifications
{
    using System;

    public class NotificationItem
    {
        private string _titleKey;
        private string _messageKey;
        private float _delay;
        private System.DateTime _timeStamp;

        /// <summary>
        /// One-shot form: IsRepeat stays false and both repeat values keep their defaults.
        /// </summary>
        public NotificationItem(string titleKey, string messageKey, float delay)
        {
            _titleKey = titleKey;
            _messageKey = messageKey;
            _delay = delay;
            _timeStamp = DateTime.Now;
        }

        public NotificationItem(string titleKey, string messageKey, float repeatTimeAndroid, IosInterval repeatTimeiOS)
        {
            _titleKey = titleKey;
            _messageKey = messageKey;
            _delay = repeatTimeAndroid;
            _timeStamp = DateTime.Now;

            // Repeats if either interval is set; (0, IosInterval.None) stays one-shot. The delay
            // and the Android repeat share the same value.
            if (repeatTimeAndroid > 0 || repeatTimeiOS != IosInterval.None)
            {
                IsRepeat = true;
            }

            RepeatTimeAndroid = repeatTimeAndroid;
            RepeatTimeiOS = repeatTimeiOS;
        }


        public string LocolizedTitle => Locolize(_titleKey);

        public System.DateTime NotificationTimeStamp => _timeStamp;

        public bool IsRepeat { get; private set; }

        public float RepeatTimeAndroid { get; private set; }

        public IosInterval RepeatTimeiOS { get; private set; }

        public string LocolizedMessage => Locolize(_messageKey);

        public float NotificationDelay => _delay;

        public string Locolize(string key)
        {
            return UnityUi.Localization.Localization.Get(key);
        }
    }
}
