/*
 * Declares Pandiga as a UserInputClickInteractiveObject with no added members.
 */
namespace DRARITEC.DormeNo
{
    public class Pandiga : UserInputClickInteractiveObject
    {

    }
}
