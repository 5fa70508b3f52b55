/*
 * XML-serializable entry pairing a name attribute with prefab name text.
 */
using System;using System.Xml;
using System.Xml.Serialization;

[Serializable]
public struct CPrefabMapping
{
  [XmlText]
  public string PrefabName { get; set; }
  
  [XmlAttribute]
  public string Name { get; set; }
}
