/*
 * Completes a step when Unity's SceneManager reports a loaded scene whose name equals SceneName
 * exactly. The handler is attached to the static sceneLoaded event and removed once the match
 * arrives. A scene already loaded before RunStep does not count.
 */
using System;
using UniRx;
using UnityDI;
using UnityEngine.SceneManagement;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForSceneIsLoadedLogic : IDependent, IQuestStep
    {
        private WaitForSceneIsLoaded _data;
        private IObserver<Unit> _observer;

        #region IQuestStep implementation
        public void Init (QuestStepData data)
        {
            _data = data as WaitForSceneIsLoaded;
        }

        #endregion
        #region IDependent implementation
        public void OnInjected ()
        {
        }

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit>(obs => {
                _observer = obs;

                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                }  else {
                    SceneManager.sceneLoaded += SceneManager_sceneLoaded;
                }

                return Disposable.Empty;
            });
        }

        private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode) {
            // The load mode is not checked, so an additive load of that scene also completes the
            // step.
            if (scene.name == _data.SceneName) {
                SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
                _data.IsCompleted = true;
                _observer.OnCompleted ();
            }
        }

        #endregion
        
    }
}
