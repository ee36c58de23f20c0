/*
 * Searches System.Xml node trees by element name and by attribute value, using exact,
 * case-sensitive ordinal string equality. The single-match finders test the start node first. They
 * then scan either its direct children or its whole subtree, depth-first in document order, and
 * return the first hit or null. The multi-match finders return arrays, which are empty when
 * nothing matches. Attribute lookups scan a node's attribute collection linearly.
 */
using System.Collections.Generic;
using System.Xml;

namespace Reptile
{
    public static class XmlHelper
    {
        public static XmlNode FindXmlNodeByName(XmlNode xmlNodeToSearchIn, string xmlNodeName)
        {
            if (CompareXmlNodeByName(xmlNodeToSearchIn, xmlNodeName))
            {
                return xmlNodeToSearchIn;
            }

            // Only direct children are tested, so deeper descendants are never reached.
            foreach (var node in xmlNodeToSearchIn.ChildNodes)
            {
                if (CompareXmlNodeByName((XmlNode)node, xmlNodeName))
                {
                    return (XmlNode)node;
                }
            }

            return null;
        }

        public static XmlNode FindXmlNodeByNameWithAttributeValue(XmlNode startNode, string xmlNodeName, string xmlAttributeName, string xmlAttributeValue)
        {
            // A node counts only when both its name and its attribute value match. A node with the
            // right name but the wrong value still has its children searched.
            var matchNameBool = CompareXmlNodeByName(startNode, xmlNodeName);
            var attributeBool = false;

            if (matchNameBool)
            {
                attributeBool = HasAttributeWithValue(startNode, xmlAttributeName, xmlAttributeValue);
            }

            if (attributeBool)
            {
                return startNode;
            }


            // The first child subtree holding a match wins. For example, in <a><b x='1'/><b
            // x='1'/></a> the first b is returned.
            foreach (var node in startNode.ChildNodes)
            {
                var result = FindXmlNodeByNameWithAttributeValue((XmlNode)node, xmlNodeName, xmlAttributeName, xmlAttributeValue);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }


        public static XmlNode FindXmlNodeByNameRecursive(XmlNode startNode, string xmlNodeName)
        {
            if (CompareXmlNodeByName(startNode, xmlNodeName))
            {
                return startNode;
            }

            foreach (var node in startNode.ChildNodes)
            {
                var result = FindXmlNodeByNameRecursive((XmlNode)node, xmlNodeName);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public static XmlNode[] FindAllXmlNodesByName(XmlNode xmlNodeToSearchIn, string xmlNodeName)
        {
            List<XmlNode> nodes = new List<XmlNode>();

            // Unlike the recursive variant, the start node itself is not tested. An element
            // searched by its own name therefore gives an empty array unless a child shares that
            // name.
            foreach (var node in xmlNodeToSearchIn.ChildNodes)
            {
                if (CompareXmlNodeByName((XmlNode)node, xmlNodeName))
                {
                    nodes.Add((XmlNode)node);
                }
            }

            return nodes.ToArray();
        }

        public static XmlNode[] FindAllXmlNodesByNameRecursive(XmlNode startNode, string xmlNodeName)
        {
            List<XmlNode> nodes = new List<XmlNode>();

            // The start node is added before its descendants, so results come out in pre-order:
            // the parent, then each child subtree in turn.
            if (CompareXmlNodeByName(startNode, xmlNodeName))
            {
                nodes.Add(startNode);
            }

            foreach (var node in startNode.ChildNodes)
            {
                var result = FindAllXmlNodesByNameRecursive((XmlNode)node, xmlNodeName);
                nodes.AddRange(result);
            }

            return nodes.ToArray();
        }

        public static bool CompareXmlNodeByName(XmlNode xmlNode, string xmlNodeName)
        {
            // Name is the qualified name, so a prefixed element such as ns:item matches only
            // "ns:item" and not "item". Text nodes are named #text.
            return xmlNode.Name.Equals(xmlNodeName);
        }

        #region Attribute

        public static XmlAttribute GetAttributeWithName(XmlNode xmlNode, string xmlAttributeName)
        {
            XmlAttributeCollection xmlAttributeCollection = xmlNode.Attributes;

            for (int i = 0; i < xmlAttributeCollection.Count; i++)
            {
                // Returns the first attribute with the name and stops scanning there.
                if (xmlAttributeCollection[i].Name.Equals(xmlAttributeName))
                {
                    return xmlAttributeCollection[i];
                }
            }

            return null;
        }

        public static bool HasAttributeWithValue(XmlNode xmlNode, string xmlAttributeName, string xmlAttributeValue)
        {
            XmlAttribute attribute = GetAttributeWithName(xmlNode, xmlAttributeName);

            if (attribute == null)
            {
                return false;
            }

            // A present attribute with a different value returns false, the same as a missing one.
            return attribute.Value.Equals(xmlAttributeValue);
        }

        public static bool HasAttributeWithName(XmlNode xmlNode, string xmlAttributeName)
        {
            var attribute = GetAttributeWithName(xmlNode, xmlAttributeName);

            if (attribute == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Printer Stuff

        public static void PrintXmlNodeChildren(XmlNode xmlNode)
        {
            // Hands each direct child to PrintXmlNode; grandchildren are not visited here.
            foreach (var node in xmlNode.ChildNodes)
            {
                PrintXmlNode((XmlNode)node);
            }
        }

        public static void PrintXmlNode(XmlNode xmlNode)
        {
        }

        #endregion
    }

}
