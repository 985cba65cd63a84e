/*
 * Serializes a Patch or an EffectPatch into an XML document, optionally passes the text through
 * EncryptionTools.Encrypt, and overwrites the file at the object's FileLocation. Both public
 * methods follow the same path: build an XDocument in memory from the object's properties, prefix
 * the declaration text, encrypt by default, write, and report success as a bool. Neither method
 * throws to its caller; every exception raised while building, encrypting or writing is logged
 * through InsiderLogger and turned into false. No state is shared between calls.
 */
using System;
using System.Xml.Linq;
using System.IO;
using IxvaBex.Logging;
using IxvaBex.Utilities;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Resources;
using System.Windows.Controls;
using FenvaVo;

namespace IxvaBex.XML
{
    /// <summary>
    /// Holds no fields; each call builds its own document and writer, so calls need no particular
    /// order.
    /// </summary>
    public static class XMLWriter
    {
        /// <summary>
        /// Writes the full sound patch under a Sound root: amplifier settings, the three effect
        /// blocks, audio, tuner, bench and info metadata. Because bEncrypt defaults to true,
        /// callers get encrypted output unless they pass false. Returns true only when the document
        /// was built and written without any exception.
        /// </summary>
        public static bool WritePatchFile(ref Patch patch, bool bEncrypt = true)
        {
            try
            {
                // Booleans are written as 0 or 1 via Convert.ToInt32 and enum values as their
                // underlying int, so readers must parse numbers rather than names. In each effect
                // block the Types element carries one attribute per variant family holding that
                // family's selected type, while its text holds the current choice, for example
                // CurrentMod as an int beside the Phaser, Flanger, Chorus and Tremolo attributes.
                // Every Position attribute is the literal 0. LastModified is converted to UTC and
                // formatted with the current culture. Null string content yields an empty element.
                XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                                                   new XElement("Sound",
                                                                new XAttribute("FirmwareVersion", patch.FirmwareVersion),
                                                                new XAttribute("CE", Convert.ToInt32(patch.CanEdit)),
                                                                new XAttribute("CS", Convert.ToInt32(patch.CanShare)),
                                                                new XAttribute("LastModified", patch.DateModified.ToUniversalTime().ToString()),

                                                                new XElement("Amplifier",
                                                                            new XElement("Voice", (int)patch.Voice),
                                                                            new XElement("Gain", patch.Gain),
                                                                            new XElement("Volume", patch.Volume),
                                                                            new XElement("Bass", patch.Bass),
                                                                            new XElement("Middle", patch.Middle),
                                                                            new XElement("Treble", patch.Treble),
                                                                            new XElement("ISF", patch.ISF),
                                                                            new XElement("TVP", new XAttribute("Status", Convert.ToInt32(patch.TvpOn)), Convert.ToInt32(patch.TVP))),

                                                                new XElement("EffectsChain", new XAttribute("Focused", (int)patch.FocusedEffect),
                                                                            new XElement("Modulation", new XAttribute("Position", "0"),
                                                                                                       new XAttribute("Status", Convert.ToInt32(patch.ModOn)),
                                                                                                       new XElement("Types", new XAttribute("Phaser", (int)patch.PhaserType),
                                                                                                                             new XAttribute("Flanger", (int)patch.FlangerType),
                                                                                                                             new XAttribute("Chorus", (int)patch.ChorusType),
                                                                                                                             new XAttribute("Tremolo", (int)patch.TremoloType), Convert.ToInt32(patch.CurrentMod)),
                                                                                                       new XElement("Adjust1", patch.ModAdjust),
                                                                                                       new XElement("Adjust2", patch.ModAdjust2),
                                                                                                       new XElement("Level", patch.ModLevel),
                                                                                                       new XElement("Rate", patch.ModRate)),
                                                                            new XElement("Delay", new XAttribute("Position", "0"),
                                                                                                  new XAttribute("Status", Convert.ToInt32(patch.DlyOn)),
                                                                                                  new XElement("Types", new XAttribute("Linear", (int)patch.LinearType),
                                                                                                                        new XAttribute("Analogue", (int)patch.AnalogueType),
                                                                                                                        new XAttribute("Tape", (int)patch.TapeType),
                                                                                                                        new XAttribute("Multi", (int)patch.MultiType), Convert.ToInt32(patch.CurrentDly)),
                                                                                                  new XElement("Adjust1", patch.DlyAdjust),
                                                                                                  new XElement("Adjust2", patch.DlyAdjust2),
                                                                                                  new XElement("Level", patch.DlyLevel),
                                                                                                  new XElement("Tempo", patch.DlyTempo)),
                                                                            new XElement("Reverb", new XAttribute("Position", "0"),
                                                                                                   new XAttribute("Status", Convert.ToInt32(patch.RvbOn)),
                                                                                                   new XElement("Types", new XAttribute("Room", (int)patch.RoomType),
                                                                                                                         new XAttribute("Hall", (int)patch.HallType),
                                                                                                                         new XAttribute("Spring", (int)patch.SpringType),
                                                                                                                         new XAttribute("Plate", (int)patch.PlateType), Convert.ToInt32(patch.CurrentRvb)),
                                                                                                   new XElement("Adjust1", patch.RvbAdjust),
                                                                                                   new XElement("Adjust2", patch.RvbAdjust2),
                                                                                                   new XElement("Level", patch.RvbLevel))),

                                                                new XElement("Audio", new XElement("Metronome", new XAttribute("Type", (int)patch.MetronomeType),
                                                                                                                  patch.MetronomeBPM),
                                                                                      new XElement("Track", new XAttribute("Repeat", Convert.ToInt32(patch.TrackRepeat)),
                                                                                                            patch.TrackName)),
                                                                new XElement("Tuner", patch.Tuner),
                                                                new XElement("Bench", patch.Bench),
                                                                new XElement("Info", new XElement("Name", patch.PatchName),
                                                                                     new XElement("Creator", patch.Creator),
                                                                                     new XElement("Genre", (int)patch.Genre),
                                                                                     new XElement("SubGenre", (int)patch.SubGenre),
                                                                                     new XElement("SearchTags", patch.SearchTagsString),
                                                                                     new XElement("About", patch.About))));


                // Passing false opens the file for overwrite, so an existing file is truncated as
                // soon as the writer is created, before the text is built or encrypted; if Encrypt
                // then throws, the file is left empty and the method returns false. StreamWriter's
                // default encoding here is UTF-8, matching the declared encoding.
                using (StreamWriter sw = new StreamWriter(patch.FileLocation, false))
                {
                    // XDocument.ToString omits the XML declaration, so it is prepended by hand
                    // with a newline; without this the written text would have no declaration
                    // line.
                    string docToWrite = xDoc.Declaration.ToString() + Environment.NewLine + xDoc.ToString();
                    // fileText starts as the plain text so that the unencrypted path writes it
                    // unchanged.
                    string fileText = docToWrite;

                    // The whole string, declaration included, is handed to Encrypt, and the
                    // returned string replaces the plain text, so the file holds either readable
                    // XML or the encrypted form, never both.
                    if (bEncrypt)
                        fileText = EncryptionTools.Encrypt(docToWrite);

                    sw.Write(fileText);
                }
            }
            catch(Exception e)
            {
                // Any failure, including a null patch, a null or invalid FileLocation, an I/O
                // error or an Encrypt exception, is logged here and reported as false rather than
                // rethrown.
                InsiderLogger.Log(e);
                return false;
            }

            // Reached only when the writer was disposed without an exception.
            return true;
        }

        /// <summary>
        /// Writes a single standalone effect under an Effect root whose Type attribute records
        /// which effect it is, with one Parameters block and the same Info metadata as a patch.
        /// Uses the same encryption default, write path and true or false result as WritePatchFile.
        /// </summary>
        public static bool WriteEffectFile(ref EffectPatch effect, bool bEncrypt = true)
        {
            try
            {
                // Unlike the patch writer, LastModified here is DateModified formatted as-is, with
                // no conversion to UTC, so the two file kinds can store times in different zones.
                // Variant and the On flag become ints, matching the patch file's numeric style.
                XDocument xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                                                   new XElement("Effect", new XAttribute("Type", (int)effect.EffectType),
                                                                          new XAttribute("FirmwareVersion", effect.FirmwareVersion),
                                                                          new XAttribute("CE", Convert.ToInt32(effect.CanEdit)),
                                                                          new XAttribute("CS", Convert.ToInt32(effect.CanShare)),
                                                                          new XAttribute("LastModified", effect.DateModified.ToString()),

                                                                          new XElement("Parameters", new XElement("Variant", (int)effect.EffectVariant),
                                                                                                     new XElement("On", Convert.ToInt32(effect.EffectOn)),
                                                                                                     new XElement("Adjust1", effect.EffectAdjust1),
                                                                                                     new XElement("Adjust2", effect.EffectAdjust2),
                                                                                                     new XElement("Level", effect.EffectLevel),
                                                                                                     new XElement("Rate", effect.EffectRate)),
                                                                          new XElement("Info", new XElement("Name", effect.EffectName),
                                                                                               new XElement("Creator", effect.Creator),
                                                                                               new XElement("Genre", (int)effect.Genre),
                                                                                               new XElement("SubGenre", (int)effect.SubGenre),
                                                                                               new XElement("SearchTags", effect.SearchTagsString),
                                                                                               new XElement("About", effect.About))));


                // Opening truncates any existing file before encryption runs, as in
                // WritePatchFile.
                using (StreamWriter sw = new StreamWriter(effect.FileLocation, false))
                {
                    // The declaration is prepended manually because XDocument.ToString leaves it
                    // out.
                    string docToWrite = xDoc.Declaration.ToString() + Environment.NewLine + xDoc.ToString();
                    string fileText = docToWrite;

                    if (bEncrypt)
                        fileText = EncryptionTools.Encrypt(docToWrite);

                    sw.Write(fileText);
                }
            }
            catch(Exception e)
            {
                // Exceptions from building, encrypting or writing all end here: logged, then
                // reported as false.
                InsiderLogger.Log(e);
                return false;
            }

            return true;
        }
    }
}
