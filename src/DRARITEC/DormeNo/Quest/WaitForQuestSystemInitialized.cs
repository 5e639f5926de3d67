/*
 * Fieldless step data for waiting until the quest system is initialized.
 */
namespace DRARITEC.DormeNo.Quest
{
    public class WaitForQuestSystemInitialized : QuestStepData
    {
    }
}
