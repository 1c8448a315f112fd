using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Soltemex.DroidBuilder.Common;

namespace Soltemex.DroidBuilder.Helpers
{
    public static class UpdateReferenceHelper
    {
        /// <summary>
        /// For every hex literal in any .smali file under targetDirectory that is an id in the
        /// original public.xml, finds the entry with the same type and name in the target file.
        /// Files are rewritten unless searchOnly is set. Returns one entry per distinct original
        /// value.
        /// </summary>
        public static IEnumerable<ResourceReference> UpdateReference(
            String targetDirectory, String originalDefinition,
            String targetDefinition, Boolean searchOnly)
        {
            // Check target directory
            if (!Directory.Exists(targetDirectory))
            {
                throw new Exception("The directory does not exist.");
            }

            Dictionary<Int64, ResourceReference> references = new Dictionary<Int64, ResourceReference>();
            String[] files = Directory.GetFiles(targetDirectory, "*.smali", SearchOption.AllDirectories);

            XmlDocument originalPublicXml = new XmlDocument();
            XmlDocument targetPublicXml = new XmlDocument();
            // Null resolvers keep Load from fetching external DTDs or entities.
            originalPublicXml.XmlResolver = null;
            targetPublicXml.XmlResolver = null;
            originalPublicXml.Load(originalDefinition);
            targetPublicXml.Load(targetDefinition);

            foreach (var file in files)
            {
                string fileContent = File.ReadAllText(file);
                // Five or more hex digits. Resource ids have the form 0x7f020001.
                var matches = Regex.Matches(fileContent, "0x([0-9a-f]{5,})", RegexOptions.IgnoreCase);
                bool updated = false;
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                foreach (Match match in matches)
                {
                    Int64 value = Int64.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                    // The value is reformatted as 8 lowercase digits, so 0x7F0200AB in smali finds
                    // id="0x7f0200ab". The XML ids must be written in that lowercase 8-digit form.
                    var originalNode = originalPublicXml.SelectSingleNode(String.Format("resources/public[@id='0x{0}']", value.ToString("x8")));
                    if (null == originalNode)
                    {
                        continue;
                    }

                    ResourceReference refData = new ResourceReference() {
                        Type = originalNode.Attributes["type"].Value,
                        Name = originalNode.Attributes["name"].Value,
                        Value = value
                    };

                    // Matched by type and name, because a name is unique only within its type.
                    var targetNode = targetPublicXml.SelectSingleNode(String.Format("resources/public[@type='{0}' and @name='{1}']", refData.Type, refData.Name));
                    if (null != targetNode)
                    {
                        string newTextHex = targetNode.Attributes["id"].Value;
                        // Assumes the id has a two-character prefix such as "0x".
                        Int64 newTextReferenceId = Int64.Parse(newTextHex.Substring(2), System.Globalization.NumberStyles.HexNumber);
                        if (newTextReferenceId != value)
                        {
                            refData.UpdatedValue = newTextReferenceId;

                            if (!searchOnly)
                            {
                                // Every occurrence of this literal is swapped after all matches are
                                // seen, so a new id that equals another old id is not swapped
                                // again. The replacement keeps the id text exactly as written in
                                // the target XML.
                                replacements[match.Value] = newTextHex;
                                updated = true;
                            }

                            StatusReport.Update(String.Format("Updated type: {0}, name: {1}, id: {2}",
                                targetNode.Attributes["type"].Value,
                                targetNode.Attributes["name"].Value,
                                targetNode.Attributes["id"].Value));
                        }
                    }

                    // When a value occurs again, the entry from its first occurrence is kept.
                    if (!references.ContainsKey(value))
                    {
                        references.Add(value, refData);
                    }
                }

                if (updated)
                {
                    fileContent = Regex.Replace(fileContent, "0x([0-9a-f]{5,})", m => replacements.ContainsKey(m.Value) ? replacements[m.Value] : m.Value, RegexOptions.IgnoreCase);
                    // Written only when something changed, which never happens with searchOnly.
                    File.WriteAllText(file, fileContent);
                }
            }

            return references.Values;
        }
    }
}
