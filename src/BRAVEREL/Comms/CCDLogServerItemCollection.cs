/*
 * Holds a list of CCDLogServerItem objects that PersistedXML can save to and open from XML, under
 * the root element CCDLogServerItemCollection with each item written as an itm element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Braverel.XML;

namespace Braverel.Comms
{
    [XmlRoot("CCDLogServerItemCollection")]
    public class CCDLogServerItemCollection : PersistedXML
    {
        /***** Variables *****/
        #region variables
        private List<CCDLogServerItem> _items = new List<CCDLogServerItem>();
        #endregion

        /***** Constructors *****/
        #region constructors
        public CCDLogServerItemCollection()
        {
        }
        #endregion

        /***** Properties *****/
        #region properties
        [XmlElement("itm")]
        public List<CCDLogServerItem> Items { get { return _items; } set { _items = value; } }
        #endregion
    }
}
