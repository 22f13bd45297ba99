/*
 * Splits one fixed-width line received from an exchange into named text fields and returns them as
 * a CParseObj. The parameterless constructor sets two built-in regular expressions and loads
 * Parser.xml from the executable's folder. The constructor taking a name then replaces m_Pattern
 * with the PATTERN of the matching Centrala entry, if there is one. ParseEx applies m_Pattern to
 * one line per call and gives null for a line that does not match. Nothing in this class changes
 * the patterns after construction, so another exchange needs a new parser.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace zenviFen
{
    public class CentralaParser
    {
        /// <summary>
        /// Name looked up in Parser.xml; it stays empty when the parameterless constructor is used.
        /// </summary>
        protected string m_Centrala = "";
        /// <summary>
        /// Used by ParseEx. A pattern taken from the XML must define the groups DATE, Ext1, TIME,
        /// EXT, CO, DIALNUMBER, DURATION and CODE, because a group name missing from the pattern
        /// yields an empty Value rather than an error.
        /// </summary>
        protected string m_Pattern;
        protected string m_XMLFile = Application.StartupPath + "\\Parser.xml";
        protected XmlDocument xmlDoc;

        public CentralaParser()
        {
            // Fixed column widths 9, 1, 8, 5, 3, 38 and 10 add up to 74 characters, with CODE
            // taking whatever follows. Because of ^ and $, a line shorter than 74 characters does
            // not match at all.
            m_Pattern = @"^(?<DATE>.{9})(?<Ext1>.{1})(?<TIME>.{8})(?<EXT>.{5})(?<CO>.{3})(?<DIALNUMBER>.{38})(?<DURATION>.{10})(?<CODE>.*)$";
            // Fixed widths 9, 10, 4, 3, 31, 9 and 11 add up to 77 characters, with Ext1 taking the
            // rest. The field order differs from m_Pattern.
            m_Pattern1 = @"^(?<DATE>.{9})(?<TIME>.{10})(?<EXT>.{4})(?<CO>.{3})(?<DIALNUMBER>.{31})(?<DURATION>.{9})(?<CODE>.{11})(?<Ext1>.*)$";
            // Runs after both patterns are set, so the built-in m_Pattern is already in place as
            // the fallback for GetPatternString.
            ReadXMLDoc();
        }

        /// <summary>
        /// this() loads the XML first, which GetPatternString needs. The built-in pattern stays
        /// when no entry matches or the XML could not be loaded.
        /// </summary>
        public CentralaParser(string centrala)
            : this()
        {
            m_Centrala = centrala;
            m_Pattern = GetPatternString(m_Centrala);
        }

        /// <summary>
        /// Read the XML file where the parse parameteres are set
        /// for exchanges.
        /// </summary>
        protected virtual void ReadXMLDoc()
        {
            try
            {
                // Throw an IO exception if the file is not present on the hard drive
                if (!File.Exists(m_XMLFile))
                {
                    // Sends a missing file to the general catch below, so it is reported in the
                    // same message box as a load error.
                    throw new IOException("Couldn't find: " + m_XMLFile);
                }

                this.xmlDoc = new XmlDocument();
                // Stops the document from fetching external DTDs or entities while it loads.
                this.xmlDoc.XmlResolver = null;
                this.xmlDoc.Load(m_XMLFile);
            }
            catch (XmlException xmlex)
            {
                MessageBox.Show(xmlex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// GetPatternString returns the parse parameters 
        /// for the exchange selected by the usr, or the current pattern when none is found.
        /// </summary>
        /// <param name="centrala"></param>
        /// <returns></returns>
        protected string GetPatternString(string centrala)
        {
            // Starting from the current pattern gives the fallback that is returned when the XML
            // has no usable entry.
            string pattern = m_Pattern;

            if (xmlDoc == null)
            {
                return pattern;
            }

            System.Xml.XmlNode centrali = null;

            // Centrali is found either at top level, which ends the search, or one level down. A
            // match one level down does not end the outer loop, so a later node's Centrali child
            // replaces it.
            foreach (System.Xml.XmlNode node in xmlDoc.ChildNodes)
            {
                if (node.Name == "Centrali")
                {
                    centrali = node;
                    break;
                }
                else if (node.HasChildNodes)
                {
                    foreach (System.Xml.XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "Centrali")
                        {
                            centrali = child;
                            break;
                        }
                    }

                }
            }

            if (centrali != null && centrali.HasChildNodes)
            {
                foreach (System.Xml.XmlNode centrali_node in centrali.ChildNodes)
                {
                    if (centrali_node.Name == "Centrala")
                    {
                        string Name = string.Empty;


                        if (centrali_node.Attributes["NAME"] != null)
                        {

                            Name = centrali_node.Attributes["NAME"].InnerText.Trim();
                        }

                        // The comparison is exact and case-sensitive against the trimmed NAME.
                        // There is no break, so when several entries share a name, the last one's
                        // PATTERN wins.
                        if (Name == centrala && centrali_node.Attributes["PATTERN"] != null)
                        {
                            pattern = centrali_node.Attributes["PATTERN"].InnerText.Trim();
                        }
                    }
                }
            }

            return pattern;
        }



        protected string m_Pattern1;
        public void Parse(string line)
        {
            Regex regex = new Regex(m_Pattern1);
            Match match = regex.Match(line);

            if (!match.Success)
            {
                return;
            }

            string Date = match.Groups["DATE"].Value;
            string Ext1 = match.Groups["Ext1"].Value;
            string Time = match.Groups["TIME"].Value;
            string EXT = match.Groups["EXT"].Value;
            string CO = match.Groups["CO"].Value;
            string DIALNUMBER = match.Groups["DIALNUMBER"].Value;
            string DURATION = match.Groups["DURATION"].Value;
            string CODE = match.Groups["CODE"].Value;
        }

        /// <summary>
        /// Parse the line wich is recived from the exchange.
        /// Greate CParseObj and fill it with the data from the recived line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public CParseObj ParseEx(String line)
        {
            // A Regex is built on every call. The whole line must fit the pattern, because
            // m_Pattern is anchored with ^ and $.
            Regex regex = new Regex(m_Pattern);
            Match match = regex.Match(line);

            if (!match.Success)
            {
                return null;
            }

            CParseObj parseObj = new CParseObj();
            // Date is stored untrimmed, unlike every other field.
            parseObj.Date = match.Groups["DATE"].Value;
            parseObj.Ext1 = match.Groups["Ext1"].Value.Trim();

            // Ext1 becomes a flag: any non-blank character turns it into "*", and a blank field
            // stays empty.
            if (parseObj.Ext1 != null && parseObj.Ext1 != string.Empty)
            {
                parseObj.Ext1 = "*";
            }

            parseObj.Time = match.Groups["TIME"].Value.Trim();
            parseObj.EXT = match.Groups["EXT"].Value.Trim();
            parseObj.CO = match.Groups["CO"].Value.Trim();
            parseObj.DIALNUMBER = match.Groups["DIALNUMBER"].Value.Trim();
            parseObj.DURATION = match.Groups["DURATION"].Value.Trim();
            parseObj.CODE = match.Groups["CODE"].Value.Trim();

            return parseObj;
        }
    }

    /// <summary>
    /// CParseObj class is used from CentralaParser class
    /// </summary>
    public class CParseObj
    {
        public string Date;
        /// <summary>
        /// Either "*" or empty, as set by ParseEx.
        /// </summary>
        public string Ext1;
        public string Time;
        public string EXT;
        public string CO;
        public string DIALNUMBER;
        public string DURATION;
        public string CODE;
        
        /// <summary>
        /// Builds one "Name: value" line per field, in declaration order, with each line ending in
        /// a space and a newline.
        /// </summary>
        public override string ToString()
        {
            string buffer = "";
            
            buffer += string.Format("Date: {0} \n", Date);
            buffer += string.Format("Ext1: {0} \n", Ext1);
            buffer += string.Format("Time: {0} \n", Time);
            buffer += string.Format("EXT: {0} \n", EXT);
            buffer += string.Format("CO: {0} \n", CO);
            buffer += string.Format("DIALNUMBER: {0} \n", DIALNUMBER);
            buffer += string.Format("DURATION: {0} \n", DURATION);
            buffer += string.Format("CODE: {0} \n", CODE);
            
            return buffer;
        }
    }
}
