// Replacement for SALSA lip-sync's UMA add-on (CrazyMinnow.SALSA.UMA.CM_UmaSync), written from the
// game's calls: it links an UMA character to its Salsa3D, through which the game plays voiced lines.
using UnityEngine;

namespace CrazyMinnow.SALSA.UMA
{
	public class CM_UmaSync : MonoBehaviour
	{
		public Salsa3D salsa3D;
	}
}
