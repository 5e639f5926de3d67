/*
 * Fills a grid with one button per random quest number and activates that quest in the QuestSystem
 * when a button is clicked. The buttons are clones of a template object, which is hidden after
 * cloning.
 */
using UnityDI.SceneObjectBinding;
using UnityEngine.UI;
using UnityEngine;
using UnityDI;
using DRARITEC.DormeNo.Quest;

namespace DRARITEC.DormeNo.UI
{
    public class RandomQuestsPanel : SceneObject
    {
        [Dependency]
        public QuestSystem QuestSystem
        {
            get;
            set;
        }

        [SerializeField]
        private GameObject _buttonPattern;

        private void Start()
        {
            var questsCount = QuestSystem.GetNumberOfRandomQuests();

            var gridGroup = GetComponentInChildren<GridLayoutGroup>();

            // The loop starts at 1 and stops below the count: with 4 quests, buttons 1, 2 and 3
            // are made.
            for (int i = 1; i < questsCount; i++)
            {
                var randomQuestButton = Instantiate(_buttonPattern);
                randomQuestButton.transform.SetParent(gridGroup.gameObject.transform);
                randomQuestButton.SetActive(true);
                // SetParent keeps world scale by default, so local scale is reset to 1.
                randomQuestButton.transform.localScale = new Vector3(1,1,1);
                randomQuestButton.GetComponentInChildren<Text>().text = i.ToString();

                randomQuestButton.GetComponentInChildren<Button>().onClick.AddListener(() =>
                    {
                        // The quest number is read back from the label text when the button is
                        // clicked.
                        ActivateRandomQuest(int.Parse(randomQuestButton.GetComponentInChildren<Text>().text));
                });
            }

            _buttonPattern.SetActive(false);
        }

        private void ActivateRandomQuest(int questNumber)
        {
            QuestSystem.ActivateRandomQuest(questNumber);
        }
    }
}
