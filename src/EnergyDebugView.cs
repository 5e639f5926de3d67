/*
 * Shows one character's energy on a child slider and colours two indicator images green or gray
 * for whether that character is active and enabled.
 */
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Model;
using DRARITEC.Model;
using UnityEngine;
using UnityEngine.UI;
using UnityDI;
using UnityDI.SceneObjectBinding;

public class EnergyDebugView : SceneObject
{
    [SerializeField] private CharacterType _characterType;
    [SerializeField] private Image _activeIndicator;
    [SerializeField] private Image _enabledIndicator;

    [Dependency]
    public GameModel GameModel { get; set; }

    private CharacterModel _characterModel;
    private Slider _slider;

    /// <summary>
    /// The model is looked up once by the serialized character type after base.Awake, so Update
    /// reads the same model for the object's whole lifetime.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _characterModel = GameModel.GetCharacterModelByType(_characterType);
        _slider = GetComponentInChildren<Slider>();
    }

    /// <summary>
    /// The indicators are polled every frame instead of subscribing to events.
    /// </summary>
    void Update()
    {
        _slider.value = _characterModel.Energy.Amount;
        _activeIndicator.color = _characterModel.IsActive ? Color.green : Color.gray;
        _enabledIndicator.color = _characterModel.IsEnabled ? Color.green : Color.gray;
    }
}
