using UnityEngine;

namespace Beldavik.SceneManagement
{
	/// <summary>
	/// The tips the loading screen shows, one picked at random for each load.
	/// </summary>
	public class SceneLoaderTips : ScriptableObject
	{
		[SerializeField]
		private string[] m_tips;

		public string GetRandomTip()
		{
			return ( m_tips != null && m_tips.Length > 0 ) ? m_tips[Random.Range( 0, m_tips.Length )] : string.Empty;
		}
	}
}
