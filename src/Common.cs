/*
 * These helpers sort a log file into grain or cotton harvest by searching its text for marker
 * substrings. They also read typed values from XML child elements and attributes, and repair .fdl
 * files. Element and attribute readers convert the raw text to the runtime type of the default the
 * caller passes, and return the default when nothing is found. The repair pass uses the attribute
 * reader to test each Brand's sourceNode, copies the Field's attribute when the value is empty,
 * and saves a file only if something changed.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using torranor = TorraNor.COM.FODM;

namespace TorraNor.FODDs.eicSub2404
{
    public static class Common
    {
        /// <summary>
        /// Creates a COM object using the indicated program ID.
        /// </summary>
        /// <param name="ProgID">The program ID for the COM object we want.</param>
        /// <remarks>The caller is responsible for marshalling the returned object to the appropriate COM interface. Use:
        /// COMSpecificInterface obj = (COMSpecificInterface) Common.CreateObject("COMSpecificInterface"); 
        /// or create the object directly using:
        /// COMSpecificInterface obj = Activator.CreateInstance(Type.GetTypeFromProgID("COMSpecificInterface", true)) as COMSpecificInterface;
        /// where COMSpecificInterface is the COM class you want to create.
        ///</remarks>
        public static Object CreateObject(string ProgID)
        {
            // The empty server name tells the Visual Basic helper to create the object on the
            // local machine.
            return Microsoft.VisualBasic.Interaction.CreateObject(ProgID, "");
        }

        public static bool IsLogFileHarvest(string logFile)
        {
            // The two checks exclude each other, so the result is true exactly when the file
            // exists and contains "dtiHarvest". Each check reads the file on its own, so the file
            // may be read twice.
            bool result = (IsLogFileGrainHarvest(logFile) || (IsLogFileCottonHarvest(logFile)));
            return result;
        }

        public static bool IsLogFileGrainHarvest(string logFile)
        {
            // A missing file gives false rather than an exception. A read failure on an existing
            // file is not caught here.
            if (File.Exists(logFile))
            {
                string fileContent = File.ReadAllText(logFile);
                // Text with "dtiHarvest" but no "dtiCotton" counts as grain. For example, text
                // holding both markers gives false here but true in the cotton check.
                if (fileContent.Contains("dtiHarvest"))
                {
                    if (fileContent.Contains("dtiCotton"))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static bool IsLogFileCottonHarvest(string logFile)
        {
            if (File.Exists(logFile))
            {
                string fileContent = File.ReadAllText(logFile);
                // Cotton needs both markers. Text holding "dtiCotton" alone is false, because
                // "dtiHarvest" is tested first.
                if (fileContent.Contains("dtiHarvest"))
                {
                    if (fileContent.Contains("dtiCotton"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static XmlNode XML_SearchForChild(string tag, XmlNode xmlNode)
        {
            try
            {
                // Only direct children are scanned, and the first one is returned. LocalName is
                // compared case-sensitively and without regard to namespace, so "Brand" in any
                // namespace matches. The loop ends with node null when nothing matches.
                XmlNode node = xmlNode.FirstChild;
                while (node != null)
                {
                    if (node.LocalName.Equals(tag))
                    {
                        break;
                    }
                    node = node.NextSibling;
                }
                return node;
            }
            catch (Exception ex)
            {
                // A null xmlNode throws on FirstChild and ends up here, so the caller sees null
                // just as for a missing child.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }
        }

        public static Object XML_ValueFromElement(string tag, XmlNode xmlNode, Object defaultValue)
        {
            IFormatProvider formatProvider = NumberFormatInfo.InvariantInfo;
            Object result = null;
            XmlNode node = XML_SearchForChild(tag, xmlNode);
            if (node != null && node.FirstChild != null)
            {
                // If the child's first node has children of its own, InnerXml keeps that markup as
                // text. A plain text node has no children, so its InnerText is used.
                if (node.FirstChild.HasChildNodes)
                {
                    result = node.FirstChild.InnerXml;
                }
                else
                {
                    result = node.FirstChild.InnerText;
                }
                // The conversion follows the default's runtime type. For example, a default of 0
                // with text "42" yields the Int32 value 42, and "1.5" becomes 1.5 whatever the
                // current culture. A null default returns the raw string. Types not listed, such
                // as Single, come back as strings. Conversion errors are not caught, so text that
                // fails to parse throws to the caller.
                if (defaultValue != null)
                {
                    switch (defaultValue.GetType().FullName)
                    {
                        case "System.String":
                            result = Convert.ToString(result);
                            break;
                        case "System.Double":
                            result = Convert.ToDouble(result, formatProvider);
                            break;
                        case "System.Int16":
                            result = Convert.ToInt16(result, formatProvider);
                            break;
                        case "System.Int32":
                            result = Convert.ToInt32(result, formatProvider);
                            break;
                        case "System.DateTime":
                            // DateTime and Boolean are converted without the invariant provider.
                            // Dates therefore follow the current culture.
                            result = Convert.ToDateTime(result);
                            break;
                        case "System.Boolean":
                            result = Convert.ToBoolean(result);
                            break;
                        default:
                            result = Convert.ToString(result);
                            break;
                    }
                }
                return result;
            }
            else
            {
                // If no matching child exists, or it is empty, the caller's default is returned
                // as given, unconverted.
                return defaultValue;
            }
        }

        public static Object XML_ValueFromAttribute(string attrName, XmlNode xmlNode, Object defaultValue)
        {
            IFormatProvider formatProvider = NumberFormatInfo.InvariantInfo;
            Object resultValue = null;
            XmlNode attr = null;
            try
            {
                // A null xmlNode, or a node whose Attributes is null, makes this loop throw. The
                // method then returns null, not the default, unlike the missing-attribute case,
                // which returns the default.
                foreach (XmlAttribute attr2 in xmlNode.Attributes)
                {
                    if (attr2.LocalName.Equals(attrName))
                    {
                        attr = attr2;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return null;
            }

            if (attr != null)
            {
                // The value is taken from the attribute's first child node, not from attr.Value.
                resultValue = attr.FirstChild.Value;
                // As in the element reader, a null default returns the raw string.
                switch (defaultValue == null ? "" : defaultValue.GetType().FullName)
                {
                    case "System.String":
                        resultValue = Convert.ToString(resultValue);
                        break;
                    case "System.Double":
                        resultValue = Convert.ToDouble(resultValue, formatProvider);
                        break;
                    case "System.Int16":
                        resultValue = Convert.ToInt16(resultValue, formatProvider);
                        break;
                    case "System.Int32":
                        resultValue = Convert.ToInt32(resultValue, formatProvider);
                        break;
                    case "System.DateTime":
                        resultValue = Convert.ToDateTime(resultValue);
                        break;
                    case "System.Boolean":
                        resultValue = Convert.ToBoolean(resultValue);
                        break;
                    case "System.Guid":
                        resultValue = new Guid(resultValue.ToString());
                        break;
                    default:
                        resultValue = Convert.ToString(resultValue);
                        break;
                }
            }
            else
            {
                resultValue = defaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Steps through all FDL files in a cardPath/RCD directory
        /// If a RCDLogBlock ConfigBlock/Setup/Brand sourceNode attribute does not have a non-empty string for a value,
        /// then check the ConfigBlock/Setup/Field sourceNode attribute.  If the Field has a non-empty attribute value,
        /// then fix up the Brand sourceNode attribute value to be the same value.
        /// </summary>
        /// <param name="cardPath">The path to the RCD directory.</param>
        /// <returns>True if everything is ok, false otherwise.</returns>
        public static bool BrandSourceNodeFixUp(string cardPath)
        {

            try
            {
                // If there is no RCD subfolder, nothing is done and the method still returns true.
                string rcdPath = Path.Combine(cardPath, "RCD");
                if (Directory.Exists(rcdPath))
                {
                    string[] fdlFiles = Directory.GetFiles(rcdPath, "*.fdl");
                    foreach (string fdlFile in fdlFiles)
                    {
                        // Each file has its own try, so a file that fails to load or query is only
                        // logged. The remaining files are still processed.
                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(fdlFile);
                            // The XPath queries below use the "ns" and "rcdsetup" prefixes. They
                            // work only if this manager defines both; otherwise they throw and the
                            // per-file catch handles it.
                            XmlNamespaceManager nsMgr = NodeKeeper.BuildNameSpaceManager(xmlDoc);

                            //The node we want is the RCDLogBlock/ConfigBlock/ConfigBlock/Setup/Brand.
                            //This may be found using the RCDLogBlock//ConfigBlock/Setup path.

                            XmlNodeList RCDLogBlockList = xmlDoc.GetElementsByTagName("RCDLogBlock");
                            Trace.WriteLine("Number of RCDLogBlock nodes: " + RCDLogBlockList.Count);
                            // The flag is reset for each file, so each document is saved only when
                            // one of its own Brand nodes gained an attribute.
                            bool updated = false;
                            foreach (XmlNode logBlockNode in RCDLogBlockList)
                            {
                                //Note that this assumes there is only one Setup element, but that should be true for FDL files
                                XmlNode setupNode = logBlockNode.SelectSingleNode("ns:ConfigBlock/ns:Setup", nsMgr);
                                if (setupNode != null)
                                {
                                    XmlNode brandNode = setupNode.SelectSingleNode("rcdsetup:Brand", nsMgr);
                                    if (brandNode != null)
                                    {
                                        // Passing string.Empty as the default makes the reader
                                        // return a string, so the cast holds. A missing attribute
                                        // yields "" and falls into the fix-up branch.
                                        string sourceNode = (string)XML_ValueFromAttribute("sourceNode", brandNode, string.Empty);
                                        //Generally, a Brand element has no sourceNode attribute, so we'll need to add it
                                        if (sourceNode.Length == 0)
                                        {
                                            XmlNode fieldNode = setupNode.SelectSingleNode("rcdsetup:Field", nsMgr);
                                            // A Setup without a Field is skipped, and the loop
                                            // moves on to the next RCDLogBlock.
                                            if (fieldNode == null) continue;
                                            foreach (XmlAttribute attr in fieldNode.Attributes)
                                            {
                                                if (attr.LocalName.Equals("sourceNode"))
                                                {
                                                    // Cloning gives an attribute that belongs to no
                                                    // element yet, so the Field keeps its own. If the
                                                    // Brand already has an empty sourceNode, Append
                                                    // removes it first, so one attribute remains.
                                                    XmlAttribute newAttr = (XmlAttribute)attr.Clone();
                                                    brandNode.Attributes.Append(newAttr);
                                                    // Only the first sourceNode attribute found on the
                                                    // Field is copied.
                                                    updated = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The file is rewritten in place, and only when at least one Brand was
                            // changed.
                            if (updated) xmlDoc.Save(fdlFile);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
        }
    }
                }
                // True is returned even if some files failed inside the loop. False comes only
                // from errors outside it, such as an invalid path or a failed directory listing.
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return false;
            }
        }

    }
}
