/*
 * Keeps store-product settings in an editable asset. Each of five products, two classes and three
 * gem packs, has an ID string and an icon, and each gem pack also has a size. The values are set
 * in the inspector and exposed read-only, and GetIconByID maps an ID back to its icon.
 */
using UnityEngine;

namespace Beldavik
{
    /// <summary>
    /// Adds an entry to the editor's Create Asset menu, so separate sets of IDs can exist as
    /// separate asset files.
    /// </summary>
    [CreateAssetMenu(fileName="New Online Product ID", menuName="Example Studio/Online Product ID")]
    public class OnlineProductID : ScriptableObject
    {
        /// <summary>
        /// Private but serialized, so the values are edited in the inspector and other code cannot
        /// change them.
        /// </summary>
        [SerializeField]
        private Sprite      m_rangerClassIcon;

        [SerializeField]
        private Sprite      m_mageClassIcon;

        [SerializeField]
        private Sprite      m_smallGemPackIcon;

        [SerializeField]
        private Sprite      m_mediumGemPackIcon;

        [SerializeField]
        private Sprite      m_largeGemPackIcon;

        [SerializeField]
        private string      m_rangerClassID;

        [SerializeField]
        private string      m_mageClassID;

        [SerializeField]
        private string      m_smallGemPackID;

        [SerializeField]
        private string      m_mediumGemPackID;

        [SerializeField]
        private string      m_largeGemPackID;

        /// <summary>
        /// Plain inspector values that the size properties hand out unchanged.
        /// </summary>
        [SerializeField]
        private int         m_smallGemPackSize;

        [SerializeField]
        private int         m_mediumGemPackSize;

        [SerializeField]
        private int         m_largeGemPackSize;

        public Sprite RangerClassIcon
        {
            get
            {
                return m_rangerClassIcon;
            }
        }

        public Sprite MageClassIcon
        {
            get
            {
                return m_mageClassIcon;
            }
        }

        public Sprite SmallGemPackIcon
        {
            get
            {
                return m_smallGemPackIcon;
            }
        }

        public Sprite MediumGemPackIcon
        {
            get
            {
                return m_mediumGemPackIcon;
            }
        }

        public Sprite LargeGemPackIcon
        {
            get
            {
                return m_largeGemPackIcon;
            }
        }

        /// <summary>
        /// IDs are returned exactly as stored; GetIconByID matches against these same fields.
        /// </summary>
        public string RangerClassID
        {
            get
            {
                return m_rangerClassID;
            }
        }

        public string MageClassID
        {
            get
            {
                return m_mageClassID;
            }
        }

        public string SmallGemPackID
        {
            get
            {
                return m_smallGemPackID;
            }
        }

        public string MediumGemPackID
        {
            get
            {
                return m_mediumGemPackID;
            }
        }

        public string LargeGemPackID
        {
            get
            {
                return m_largeGemPackID;
            }
        }

        public int SmallGemPackSize
        {
            get
            {
                return m_smallGemPackSize;
            }
        }

        public int MediumGemPackSize
        {
            get
            {
                return m_mediumGemPackSize;
            }
        }

        public int LargeGemPackSize
        {
            get
            {
                return m_largeGemPackSize;
            }
        }
        
        /// <summary>
        /// Compares productID with the five IDs in a fixed order using case-sensitive ordinal
        /// string equality and returns the first match; if two products share an ID, the earlier
        /// one wins, for example the small gem pack icon over the medium one.
        /// </summary>
        public Sprite GetIconByID(string productID)
        {
            if(productID == m_rangerClassID)
            {
                return m_rangerClassIcon;
            }
            
            if(productID == m_mageClassID)
            {
                return m_mageClassIcon;
            }

            if(productID == m_smallGemPackID)
            {
                return m_smallGemPackIcon;
            }

            if(productID == m_mediumGemPackID)
            {
                return m_mediumGemPackIcon;
            }

            if(productID == m_largeGemPackID)
            {
                return m_largeGemPackIcon;
            }

            // Unknown IDs give null, so callers must handle a missing icon.
            return null;
        }
    }
}
