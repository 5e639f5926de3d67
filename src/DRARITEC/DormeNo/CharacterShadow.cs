/*
 * Links a character type to a mesh shadow receiver, so a character's projector can be attached to
 * the receiver that draws its shadow.
 */
using UnityEngine;

namespace DRARITEC.DormeNo
{
	public class CharacterShadow : MonoBehaviour
	{
		[SerializeField] private CharacterType _charactersType;
		[SerializeField] private FastShadowReceiver.MeshShadowReceiver _shadowReciver;

		public CharacterType CharacterType
		{
			get { return _charactersType; }
		}

		/// <summary>
		/// Replaces any projector the receiver held before.
		/// </summary>
		public void SetProjectorToReciver(Projector chProjector)
		{
			_shadowReciver.unityProjector = chProjector;
		}
	}
}
