/*
 * At Start, disables each listed behaviour when the injected QualityManager reports low graphics
 * quality, and enables it otherwise.
 */
using DRARITEC.DormeNo;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;

public class DisableComponentsByGraphics : SceneObject
{
    [SerializeField]
    private Behaviour[] _components;

    [Dependency]
    public QualityManager QualityManager { get; set; }

    private void Start()
    {
        // The setting is read only once at Start, so a later quality change does not update these
        // components.
        foreach (Behaviour item in _components)
        {
            item.enabled = !QualityManager.IsLowGraphicsQuality;
        }
    }
}
