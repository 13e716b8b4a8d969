/*
 * Builds, once per process through GetInstance, a map from data set name to the targets it holds,
 * read from XML files in the HiAR folder under StreamingAssets. LoadData always starts the map
 * with the DefaultInfo key holding one placeholder target, then adds one entry per XML file that
 * has a folder of the same name beside it and yields at least one target. ParseXml keeps a KeyItem
 * only when its .db file exists in that folder. LoadData can be called again to rebuild the map
 * from disk.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

namespace HIAR.SDK.Util
{
    public sealed class LoadDataSetHelper
    {
        /// <summary>
        /// Key and name of the placeholder entry that LoadData puts first in the map.
        /// </summary>
        public static string DefaultInfo = "----";
        public static float DefaultDisplayRatio = 0.01f;
        public static float DefaultLength = 6.0f;

        private static LoadDataSetHelper m_instance;

        public Dictionary<string, List<TargetInfo>> DataSet
        {
            get
            {
                return m_dataSet;
            }
        }

        private Dictionary<string, List<TargetInfo>> m_dataSet = new Dictionary<string, List<TargetInfo>>();
        private string m_dataSetPath;

         
        private LoadDataSetHelper()
        {
            if (m_dataSet == null)
            {
                m_dataSet = new Dictionary<string, List<TargetInfo>>();
            }
             
            m_dataSetPath = Application.streamingAssetsPath+ "/HiAR" ;
            LoadData();
        }

        public static LoadDataSetHelper GetInstance()
        {
            if (m_instance == null)
                m_instance = new LoadDataSetHelper();
            return m_instance;
        }

        public void LoadData()
        {   
            m_dataSet.Clear();
            //add default key
            List<TargetInfo> tar = new List<TargetInfo>();
            tar.Add(new TargetInfo(DefaultInfo));
            m_dataSet.Add(DefaultInfo, tar);

            List<String> xmlList = GetXmlList(m_dataSetPath);

            foreach (String file in xmlList)
            {
                List<TargetInfo> list = ParseXml(file);
                if (list == null)
                {
                    continue;
                }
                else if (list.Count > 0)
                    m_dataSet.Add(Path.GetFileNameWithoutExtension(file), list);
            }
        }

        List<String> GetXmlList(String path)
        {
            List<String> data = new List<string>();
            String[] Paths = null;
            try
            {
                // A three-letter extension pattern also matches longer extensions such as .xmlx,
                // so the EndsWith check keeps only files ending exactly in .xml.
                Paths = Directory.GetFiles(path, "*.xml");
                foreach (String s in Paths)
                {
                    if (s.EndsWith(".xml"))
                    {
                        String xmlFolder = Path.GetDirectoryName(s);
                        // For HiAR/books.xml the folder HiAR/books must exist, or the file is
                        // skipped.
                        String dataSetFolder = Path.Combine(xmlFolder, Path.GetFileNameWithoutExtension(s));
                        if (Directory.Exists(dataSetFolder))
                            data.Add(s);
                    }
                }
            }
            catch (DirectoryNotFoundException e)
            {
                // A missing HiAR folder yields an empty list, so only the default entry is loaded.
                Debug.Log("no Path :" + path);
            }

            return data;
        }

        List<TargetInfo> ParseXml(String filePath)
        {
            List<TargetInfo> list = new List<TargetInfo>();
            XmlDocument m_xmldoc = new XmlDocument();
            // A null resolver stops the document from loading external entities or DTDs.
            m_xmldoc.XmlResolver = null;
            try
            {
                m_xmldoc.Load(filePath);
            }
            catch (XmlException e)
            {
                // Null tells LoadData to skip the file; an empty list from a missing KeyItemList
                // is skipped there too.
                return null;
            }
            //root item
            XmlNode KeyItemListNode = m_xmldoc.SelectSingleNode(@"//KeyItemList");
            if (KeyItemListNode == null)
                return list;
            XmlNodeList lst = KeyItemListNode.ChildNodes;
            String xmlFolder = Path.GetDirectoryName(filePath);
            String relatedPath = Path.Combine(xmlFolder, Path.GetFileNameWithoutExtension(filePath));
            foreach (XmlNode node in lst)
            {
                if (!node.Name.Equals("KeyItem"))
                {
                    continue;
                }
                // name, width, height and extName are read without a null check, so every KeyItem
                // must carry them or the exception leaves ParseXml and LoadData.
                string name = node.Attributes["name"].Value;
                XmlAttribute targetIDAttribute = node.Attributes["targetID"];
                string targetID = "";
                if (targetIDAttribute != null) { 
                    targetID = node.Attributes["targetID"].Value;
                }
                XmlAttribute versionAttribute = node.Attributes["version"];
                string version = "";
                if (versionAttribute != null)
                { 
                    version = node.Attributes["version"].Value;
                }
                else
                {
                    // Without a version attribute the item is treated as 0.0.0 and its name
                    // replaces any targetID, so a KeyItem named cover in books.xml needs
                    // books/cover.db.
                    version = "0.0.0";
                    targetID = name;
                }



                string dbpath = Path.Combine(relatedPath, targetID);
                dbpath += ".db";
                if (File.Exists(dbpath))
                {
                    TargetInfo info = new TargetInfo(name, targetID, int.Parse(node.Attributes["width"].Value), int.Parse(node.Attributes["height"].Value), node.Attributes["extName"].Value,version);
                    list.Add(info);
                }
            }
            return list;
        }
    }
}
