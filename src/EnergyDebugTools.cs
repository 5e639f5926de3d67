/*
 * Debug actions that change the active character's energy by fixed amounts (minus 0.1, minus 1 or
 * plus 1), each through Energy.Add on the model GameModel reports as active.
 */
using DRARITEC.DormeNo;
using DRARITEC.Model;
using UnityEngine;
using UnityDI;
using UnityDI.SceneObjectBinding;

public class EnergyDebugTools : SceneObject
{
    [Dependency]
    public GameModel GameModel { get; set; }

    public void RemoveEnergyToCurrentCharacter()
    {
            GameModel.ActiveCharacter.Energy.Add(-0.1f);
    }

    public void RemoveAllEnergyToCurrentCharacter()
    {
            GameModel.ActiveCharacter.Energy.Add(-1f);
    }

    public void FillEnergyForCurrentCharacter()
    {
            GameModel.ActiveCharacter.Energy.Add(1f);
    }
}
