/*
 * Moves and turns its own GameObject to preview anchors held per gender, and every gender other
 * than Male uses the female set. A full-body preview snaps to the far anchor. Otherwise position
 * and rotation are blended between veryClose and close.
 */
using UnityEngine;

namespace Beldavik.UI {
	public class CharacterPreviewCamera : MonoBehaviour {
		[System.Serializable]
		public class PreviewSet {
			public Transform far;
			public Transform close;
			public Transform veryClose;
		}

		[SerializeField]
		private PreviewSet m_malePreview;
		[SerializeField]
		private PreviewSet m_femalePreview;

		public void SetPreview(PlayerGender gender, bool fullBodyPreview, float heightPercent) {
			if (gender == PlayerGender.Male) {
				if (fullBodyPreview) {
					transform.position = m_malePreview.far.position;
					transform.rotation = m_malePreview.far.rotation;
				}
				else {
					// A heightPercent of 0 gives veryClose, 1 gives close and 0.5 the midpoint;
					// both Lerp calls clamp values outside 0 to 1.
					transform.position = Vector3.Lerp(m_malePreview.veryClose.position, m_malePreview.close.position, heightPercent);
					transform.rotation = Quaternion.Lerp(m_malePreview.veryClose.rotation, m_malePreview.close.rotation, heightPercent);
				}
			}
			else {
				if (fullBodyPreview) {
					transform.position = m_femalePreview.far.position;
					transform.rotation = m_femalePreview.far.rotation;
				}
				else {
					transform.position = Vector3.Lerp(m_femalePreview.veryClose.position, m_femalePreview.close.position, heightPercent);
					transform.rotation = Quaternion.Lerp(m_femalePreview.veryClose.rotation, m_femalePreview.close.rotation, heightPercent);
				}
			}
		}
	}
}
