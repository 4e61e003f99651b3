/*
 * Holds the eighteen Slider references of the character creation screen as one serializable group,
 * so Unity can store them as a single nested field; it carries no logic or state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI {
	[System.Serializable]
	public class CharacterCreationSliders {
		public Slider bodyType;
		public Slider bodyTone;
		public Slider faceType;
		public Slider eyebrows;
		public Slider faceMarkings;
		public Slider hairType;
		public Slider hairColor;
		public Slider beardType;
		public Slider beardColor;
		public Slider breastSize;
		public Slider upperWeight;
		public Slider lowerWeight;
		public Slider waist;
		public Slider noseSize;
		public Slider noseInclination;
		public Slider jawSize;
		public Slider mouthSize;
		public Slider height;
	}
}
