// Replacement for the RAIN AI library: RAIN.Navigation and its namespaces. The navigation graphs are
// navigation meshes over areas of the scene: a NavMeshRig in the scene registers its area while it is
// enabled, and the manager tells which graphs hold a point.
using System;
using System.Collections.Generic;
using UnityEngine;
using RAIN.Navigation.Graph;

namespace RAIN.Navigation
{
    /// <summary>Knows the scene's navigation graphs.</summary>
    public class NavigationManager
    {
        /// <summary>The kinds of graph asked for. The scene's graphs here are all of one kind, a navigation mesh
        /// over an area, so each of them takes it.</summary>
        public enum GraphType
        {
            Navmesh,
            Standard,
            ANY
        }

        private static NavigationManager s_instance;
        private readonly List<RAINNavigationGraph> m_graphs = new List<RAINNavigationGraph>();

        public static NavigationManager Instance
        {
            get { return s_instance ?? (s_instance = new NavigationManager()); }
        }

        public List<RAINNavigationGraph> NavigationGraphs
        {
            get { return m_graphs; }
        }

        /// <summary>The graphs that hold the point, within the height offset, and carry one of the tags (any
        /// graph when no tag is given).</summary>
        public List<RAINNavigationGraph> GraphForPoint(Vector3 point, float maxHeightOffset, GraphType graphType, string[] graphTags)
        {
            var found = new List<RAINNavigationGraph>();
            foreach (RAINNavigationGraph graph in m_graphs)
            {
                if (graph.Holds(point, maxHeightOffset) && graph.HasAnyTag(graphTags)) found.Add(graph);
            }
            return found;
        }

        internal void AddGraph(RAINNavigationGraph graph)
        {
            m_graphs.Add(graph);
        }

        internal void RemoveGraph(RAINNavigationGraph graph)
        {
            m_graphs.Remove(graph);
        }
    }

    /// <summary>The AI's navigator: the tags of the graphs it may use.</summary>
    [Serializable]
    public class BasicNavigator
    {
        [SerializeField] private string[] m_graphTags = new string[0];

        public string[] GraphTags
        {
            get { return m_graphTags; }
            set { m_graphTags = value; }
        }
    }
}

namespace RAIN.Navigation.Graph
{
    /// <summary>A navigation mesh over a box of the scene, centred on its rig, level with the world's axes.</summary>
    public class RAINNavigationGraph
    {
        private readonly Transform m_origin;
        private readonly Vector3 m_size;
        private readonly string[] m_tags;

        internal RAINNavigationGraph(Transform origin, Vector3 size, string[] tags)
        {
            m_origin = origin;
            m_size = size;
            m_tags = tags ?? new string[0];
        }

        internal bool Holds(Vector3 point, float maxHeightOffset)
        {
            Vector3 offset = point - m_origin.position;
            return Mathf.Abs(offset.x) <= m_size.x / 2f && Mathf.Abs(offset.z) <= m_size.z / 2f
                && Mathf.Abs(offset.y) <= m_size.y / 2f + maxHeightOffset;
        }

        internal bool HasAnyTag(string[] tags)
        {
            if (tags == null || tags.Length == 0) return true;
            return Array.Exists(tags, tag => Array.IndexOf(m_tags, tag) >= 0);
        }
    }
}

namespace RAIN.Navigation.NavMesh
{
    using RAIN.Navigation.Graph;

    /// <summary>A navigation mesh in the scene: while enabled, its area (Size, centred on the object) is a
    /// graph of the navigation manager.</summary>
    public class NavMeshRig : MonoBehaviour
    {
        [SerializeField] private Vector3 m_size = new Vector3(10f, 0f, 10f);
        [SerializeField] private string[] m_tags = new string[0];

        private RAINNavigationGraph m_graph;

        private void OnEnable()
        {
            m_graph = new RAINNavigationGraph(transform, m_size, m_tags);
            NavigationManager.Instance.AddGraph(m_graph);
        }

        private void OnDisable()
        {
            NavigationManager.Instance.RemoveGraph(m_graph);
        }
    }
}

namespace RAIN.Navigation.Targets
{
    /// <summary>A named place in the scene that the AI can go to.</summary>
    public class NavigationTarget : MonoBehaviour
    {
        public Vector3 Position
        {
            get { return transform.position; }
        }
    }
}
