/*
 * Does nothing but log an error naming its game object whenever an instance awakes.
 */
using Beldavik.UI;
using RAIN.Core;
using RAIN.Navigation.NavMesh;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Tests
{
  public class PersistentEnemyDeath : MonoBehaviour
  {
    private void Awake()
    {
      Debug.LogError("The component PersistentEnemyDeath is no longer supported", gameObject);
    }
  }
}
