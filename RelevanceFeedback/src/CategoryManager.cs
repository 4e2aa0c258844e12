/*
 * Keeps a list of categories, each with its own name and its own number, and a many-to-many map
 * from integer identifiers to those categories. Categories come either from XML files through
 * ParseCategories, which also fills a caller's list with image names tagged by category number, or
 * from a stream through FromStream. A category must be in the list before AddIdentifier can tie an
 * identifier to its number. For that reason ToStream writes the categories before the identifier
 * pairs, and FromStream reads them back in that order.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;


namespace TaldeRo.RelevanceFeedback
{
    public class CategoryManager : IStorageObject
    {
        private List<Category>      m_categoryList;
        private MultiMap<int, Category>     m_identifierMap;

        public List<Category> CategoryList { get { return m_categoryList; } }
        public MultiMap<int, Category> IdentifierMap { get { return m_identifierMap; } }

        public CategoryManager()
        {
            m_categoryList = new List<Category>();
            m_identifierMap = new MultiMap<int, Category>();
        }

        /// <summary>
        /// Linear scan that rejects a category whose name or number is already taken; with ("a", 1)
        /// stored, both ("b", 1) and ("a", 2) return false.
        /// </summary>
        public bool AddCategory(string name, int number)
        {
            foreach (Category c in m_categoryList)
            {
                if (c.Name == name || c.Number == number)
                {
                    return false;
                }
            }

            m_categoryList.Add(new Category(name, number));
            return true;
        }

        /// <summary>
        /// Ties an identifier to the category with this number and bumps that category's count,
        /// failing on a repeated pair or an unknown number; e.g. with only category 1 stored, (10,
        /// 1) succeeds once, a second (10, 1) fails, and (10, 2) fails.
        /// </summary>
        public bool AddIdentifier(int identifier, int number)
        {
            List<Category> clist = m_identifierMap[identifier];

            foreach (Category c in clist)
            {
                if (c.Number == number)
                {
                    return false;
                }
            }

            foreach (Category c in m_categoryList)
            {
                if (c.Number == number)
                {
                    m_identifierMap.Add(identifier, c);
                    c.Add();
                    return true;
                }
            }

            return false;
        }

        public bool ParseCategories(string directory, List<ImageNumber> inList)
        {
            string[] categories;

            // This call sits outside the try, so a missing folder throws to the caller rather than
            // returning false.
            categories = Directory.GetFiles(directory + @"\categories\", "*.xml");

            foreach (string category in categories)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Stops the document from fetching external resources such as DTDs.
                    doc.XmlResolver = null;
                    doc.Load(category);

                    XmlElement element = doc.DocumentElement;

                    if (element.Name != "category")
                    {
                        throw new System.Exception();
                    }

                    // The root's children must be a name element, then an id element, then only
                    // image elements. Any other node in those places, a comment included, fails
                    // the parse, and a missing node yields a null whose use throws into the same
                    // catch.
                    XmlNode nameNode = element.FirstChild;

                    if (nameNode.Name != "name")
                    {
                        throw new System.Exception();
                    }

                    XmlNode idNode = nameNode.NextSibling;

                    if (idNode.Name != "id")
                    {
                        throw new System.Exception();
                    }

                    string name = nameNode.InnerText;
                    int number = Int32.Parse(idNode.InnerText);

                    foreach (Category existing in m_categoryList)
                    {
                        if (existing.Name == name || existing.Number == number)
                        {
                            throw new System.Exception();
                        }
                    }

                    if (!AddCategory(name, number))
                    {
                        throw new System.Exception();
                    }

                    for (XmlNode child = idNode.NextSibling; child != null; child = child.NextSibling)
                    {
                        if (child.Name != "image")
                        {
                            throw new System.Exception();
                        }
                        inList.Add(new ImageNumber(child.InnerText, number));
                    }

                }
                catch (Exception)
                {
                    // On any error, every category loaded so far is dropped, including those from
                    // earlier files. The caller's whole list is emptied, including entries it held
                    // before the call. The identifier map is left as it was.
                    m_categoryList.Clear();
                    inList.Clear();
                    return false;
                }
            }

            return true;
        }

        #region IStorageObject methods
        /// <summary>
        /// Categories are rebuilt through AddCategory, then identifier pairs through AddIdentifier,
        /// so counts are recomputed rather than read, and a duplicate or a pair naming an unknown
        /// number aborts the load. Any failure leaves both collections empty, and disposing the
        /// reader closes the stream.
        /// </summary>
        public bool FromStream(Stream stream)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int ncategories = reader.ReadInt32();

                    m_categoryList = new List<Category>();
                    for (int i = 0; i < ncategories; i++)
                    {
                        string name = reader.ReadString();
                        int number = reader.ReadInt32();
                        if (!AddCategory(name, number))
                        {
                            throw new Exception();
                        }
                    }

                    int nidentifiers = reader.ReadInt32();
                    m_identifierMap = new MultiMap<int, Category>();
                    for (int i = 0; i < nidentifiers; i++)
                    {
                        int identifier = reader.ReadInt32();
                        int number = reader.ReadInt32();

                        if (!AddIdentifier(identifier, number))
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception)
            {
                m_categoryList = new List<Category>();
                m_identifierMap = new MultiMap<int, Category>();
                return false;
            }

            return true;
        }

        public bool ToStream(Stream stream)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(m_categoryList.Count);
                    foreach (Category c in m_categoryList)
                    {
                        writer.Write(c.Name);
                        writer.Write(c.Number);
                    }
                    // Count is the total of identifier-category pairs, not of keys, matching the
                    // loop below; e.g. identifier 5 in categories 1 and 2 plus identifier 7 in
                    // category 1 writes 3, then (5,1), (5,2), (7,1).
                    writer.Write(m_identifierMap.Count);
                    foreach (int identifier in (m_identifierMap.Keys))
                    {
                        foreach (Category c in m_identifierMap[identifier])
                        {
                            writer.Write(identifier);
                            writer.Write(c.Number);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
