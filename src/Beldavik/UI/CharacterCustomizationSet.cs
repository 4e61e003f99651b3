/*
 * Maps the integer choices made during character creation onto customization assets and colors.
 * Each getter checks its index against its array and gives null, or null out values, when the
 * index falls outside it. Overlay getters work on what AvatarOverlay.Copy returns and put it in
 * Color mode. When the second index is valid they tint it, and otherwise they leave its color as
 * copied.
 */
using UnityEngine;
using Beldavik.Customization;

namespace Beldavik.UI {
	[System.Serializable]
	public class CharacterCustomizationSet {
		[Header("Armor")]
		public AvatarSlot torso;
		public AvatarSlot gloves;
		public AvatarSlot boots;
		public AvatarSlot trousers;
		public AvatarSlot shoulderPads;

		[SerializeField]
		[Header("Customization")]
		public AvatarOverlay[] bodyTypes;
		[SerializeField]
		public AvatarOverlay[] faceTypes;
		[SerializeField]
		public AvatarOverlay[] faceMarkings;
		[SerializeField]
		public AvatarOverlay[] eyebrows;
		[SerializeField]
		public AvatarHair[] beardTypes;
		[SerializeField]
		public AvatarHair[] hairTypes;

		[SerializeField]
		public Color[] bodyTones;
		[SerializeField]
		public Color[] hairColors;
		[SerializeField]
		public Color[] beardColors;

		/// <summary>
		/// Example: with three body types, bodyType 3 returns null, while bodyType 1 with bodyTone
		/// -1 returns a Color-mode overlay whose color was left untouched.
		/// </summary>
		public AvatarOverlay GetBodyType(int bodyType, int bodyTone) {
			if (bodyType >= 0 && bodyType < bodyTypes.Length) {
				AvatarOverlay res = AvatarOverlay.Copy(bodyTypes[bodyType]);
				res.overlayType = AvatarOverlay.OverlayType.Color;
				if (bodyTone >= 0 && bodyTone < bodyTones.Length) {
					res.color = bodyTones[bodyTone];
				}
				return res;
			}

			return null;
		}

		/// <summary>
		/// Faces draw their tint from the same bodyTones palette as GetBodyType, so face and body
		/// match for the same tone index.
		/// </summary>
		public AvatarOverlay GetFaceType(int faceType, int bodyTone) {
			if (faceType >= 0 && faceType < faceTypes.Length) {
				AvatarOverlay res = AvatarOverlay.Copy(faceTypes[faceType]);
				res.overlayType = AvatarOverlay.OverlayType.Color;
				if (bodyTone >= 0 && bodyTone < bodyTones.Length) {
					res.color = bodyTones[bodyTone];
				}
				return res;
			}

			return null;
		}

		/// <summary>
		/// Face markings and eyebrows keep the overlay type and color they were copied with; only
		/// the index is checked.
		/// </summary>
		public AvatarOverlay GetFaceMarking(int index) {
			if (index >= 0 && index < faceMarkings.Length) {
				return AvatarOverlay.Copy(faceMarkings[index]);
			}

			return null;
		}

		public AvatarOverlay GetEyebrows(int index) {
			if (index >= 0 && index < eyebrows.Length) {
				return AvatarOverlay.Copy(eyebrows[index]);
			}

			return null;
		}

		/// <summary>
		/// Both outputs are cleared first, so an out-of-range hair index hands the caller null for
		/// slot and overlay rather than leftover values.
		/// </summary>
		public void GetHair(int hair, int hairColor, out AvatarSlot avatarSlot, out AvatarOverlay overlay) {
			avatarSlot = null;
			overlay = null;

			if (hair >= 0 && hair < hairTypes.Length) {
				avatarSlot = hairTypes[hair].hairSlot;
				overlay = AvatarOverlay.Copy(hairTypes[hair].hairOverlay);
				overlay.overlayType = AvatarOverlay.OverlayType.Color;
				if (hairColor >= 0 && hairColor < hairColors.Length) {
					overlay.color = hairColors[hairColor];
				}
			}
		}

		/// <summary>
		/// Uses the stubble slot and overlay of the same hairTypes entry and tints it from
		/// hairColors, so stubble follows the chosen hair color.
		/// </summary>
		public void GetHairStubble(int hair, int hairColor, out AvatarSlot avatarSlot, out AvatarOverlay overlay) {
			avatarSlot = null;
			overlay = null;

			if (hair >= 0 && hair < hairTypes.Length) {
				avatarSlot = hairTypes[hair].stubbleSlot;
				overlay = AvatarOverlay.Copy(hairTypes[hair].stubbleOverlay);
				overlay.overlayType = AvatarOverlay.OverlayType.Color;
				if (hairColor >= 0 && hairColor < hairColors.Length) {
					overlay.color = hairColors[hairColor];
				}
			}
		}

		/// <summary>
		/// Beards are AvatarHair entries too, but their tint comes from beardColors, not
		/// hairColors.
		/// </summary>
		public void GetBeard(int beard, int beardColor, out AvatarSlot avatarSlot, out AvatarOverlay overlay) {
			avatarSlot = null;
			overlay = null;

			if (beard >= 0 && beard < beardTypes.Length) {
				avatarSlot = beardTypes[beard].hairSlot;
				overlay = AvatarOverlay.Copy(beardTypes[beard].hairOverlay);
				overlay.overlayType = AvatarOverlay.OverlayType.Color;
				if (beardColor >= 0 && beardColor < beardColors.Length) {
					overlay.color = beardColors[beardColor];
				}
			}
		}

		public void GetBeardStubble(int beard, int beardColor, out AvatarSlot avatarSlot, out AvatarOverlay overlay) {
			avatarSlot = null;
			overlay = null;

			if (beard >= 0 && beard < beardTypes.Length) {
				avatarSlot = beardTypes[beard].stubbleSlot;
				overlay = AvatarOverlay.Copy(beardTypes[beard].stubbleOverlay);
				overlay.overlayType = AvatarOverlay.OverlayType.Color;
				if (beardColor >= 0 && beardColor < beardColors.Length) {
					overlay.color = beardColors[beardColor];
				}
			}
		}

		/// <summary>
		/// Unlike the overlay getters, these color lookups take a caller-given defColor and pass it
		/// with the index to Utility.GetArrayElementAtOrDefault.
		/// </summary>
		public Color GetBodyTone(int bodyTone, Color defColor) {
			return Utility.GetArrayElementAtOrDefault(bodyTones, bodyTone, defColor);
		}

		public Color GetHairColor(int hairColor, Color defColor) {
			return Utility.GetArrayElementAtOrDefault(hairColors, hairColor, defColor);
		}

		public Color GetBeardColor(int beardColor, Color defColor) {
			return Utility.GetArrayElementAtOrDefault(beardColors, beardColor, defColor);
		}
	}
}
