/*
 * Loads deficiency form layouts from a JSON file and turns one stored row of answers into readable
 * text, using the layout that matches. GetJsonLayoutFile only returns an aForm. The public static
 * DefForm, which it does not set, is read by FindFormByProblemSID, FindFormByDeficiencyId and
 * GetDetails, so DefForm and its forms array must be assigned before any of them runs. GetDetails
 * walks the chosen form's items in order, pulls each value from the row, and appends one formatted
 * entry per item that has something to show.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace DataAPI.Models
{
    public static class customForms
    {
        public static aForm DefForm; 

        public static aForm GetJsonLayoutFile(string filename)
        {
            aForm theForm = null;
            try
            {
                JsonSerializer serializer = new JsonSerializer();
                using (JsonTextReader reader = new JsonTextReader(new StreamReader(filename)))
                {
                    // Deserializes the whole file into one aForm; a file holding just the JSON
                    // literal null yields null here, and that null is returned as is.
                    theForm = serializer.Deserialize<aForm>(reader);
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or bad JSON, returns an aForm whose forms
                // array is null and whose errorMsg holds the exception text, so errorMsg must be
                // checked before the result is stored in DefForm.
                if (theForm == null)
                {
                    theForm = new aForm();
                }
                theForm.errorMsg = e.Message;
            }
            return theForm;
        }

        /// <summary>
        /// One prompt in a layout. field names the row column to read, or has the form "option|k"
        /// for the k-th decimal digit of the opt column, and items is a ';'-separated choice list
        /// used by dropdown and listbox.
        /// </summary>
        public class form_item
        {
            public string prompt;
            public string field;
            public string type;
            public string items;
            public int width;
            public bool multiSelect;
            public bool manditory;
            public bool vertical;
        }

        /// <summary>
        /// GetDetails and FindFormByDeficiencyId look forms up by deficiencyId, while
        /// FindFormByProblemSID uses problemSid.
        /// </summary>
        public class form
        {
            public string name;
            public int deficiencyId;
            public int displayOrder;
            public int problemSid;
            public form_item[] form_items;
        }

        public class aForm
        {
            public form[] forms;
            public string errorMsg;
        }

        public static form GetDetails(NorleRio.SqlStmt row, int defId, bool ex, out string text)
        {
            // Same as the five-argument overload with noCr false, so every entry ends with CRLF.
            return GetDetails(row, defId, ex, out text, false);
        }

        public static form FindFormByProblemSID(int problemSid)
        {
            // Array.Find returns the first match, so with duplicate keys later forms are never
            // found; it returns null when none match.
            return Array.Find(DefForm.forms, x => x.problemSid == problemSid);
        }

        public static form FindFormByDeficiencyId(int deficiencyId)
        {
            return Array.Find(DefForm.forms, x => x.deficiencyId == deficiencyId);
        }

        public static form GetDetails(NorleRio.SqlStmt row, int defId, bool ex, out string text, bool noCr)
        {
            text = string.Empty;
            // An unknown defId gives an empty form rather than null, so text comes back empty and
            // the caller still gets a non-null form.
            form theForm = Array.Find(DefForm.forms, x => x.deficiencyId == defId);
            if (theForm == null)
            {
                theForm = new form();
                theForm.form_items = new form_item[0];
            }
            foreach (form_item item in theForm.form_items)
            {
                string note = string.Empty;
                int value = 0;
                // Known names read an int column of the same name, note reads the notes column,
                // and option reads opt; any other name leaves value 0 and note empty, so a textbox
                // whose field is not note prints an empty note.
                if (!item.field.Contains("|"))
                {
                    switch (item.field)
                    {
                        case "length":
                        case "width":
                        case "depth":
                        case "status":
                        case "item":
                        case "issue":
                            value = row.ifetch(item.field);
                            break;
                        case "note":
                            note = row.fetch("notes");
                            break;
                        case "option":
                            value = row.ifetch("opt");
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    int optValue = 0;
                    if (item.field.StartsWith("option"))
                    {
                        optValue = row.ifetch("opt");
                    }
                    if (optValue > 0)
                    {
                        string[] parts = item.field.Split('|');
                        if (parts.Length > 1)
                        {
                            int arrayIndex = NorleRio.myConvert.ToInt(parts[1], 0);
                            if (arrayIndex > 0)
                            {
                                // Picks the k-th decimal digit from the right: with opt 3521 and k
                                // 2, 3521 % 100 gives 21 and 21 / 10 gives 2.
                                value = (optValue % (int)Math.Pow(10, arrayIndex)) / (int)Math.Pow(10, arrayIndex - 1);
                            }
                        }
                    }
                }
                switch (item.type)
                {
                    case "textbox":
                        // With ex false and noCr false, prompt "Notes" and note "abc" give
                        // "Notes:\r\nabc\r\n"; with ex true they give "Notes:  abc\r\n".
                        text = text + item.prompt + (!ex ? !noCr ? ":\r\n" : "|" : ":  ") + note + (!noCr ? "\r\n" : "|");
                        break;
                    case "numericbox":
                        text = text + item.prompt + ":  " + value + (!noCr ? "\r\n" : "|");
                        break;
                    case "dropdown":
                        // value is a 1-based index into the choices, so with "Low;Medium;High" a
                        // value of 2 shows Medium; 0 or a value past the last choice adds nothing.
                        if (value > 0)
                        {
                            string[] items = item.items.Split(';');
                            if (value <= items.Length)
                            {
                                if (ex)
                                {
                                    // In ex mode, double quotes in the prompt and the choice
                                    // become single quotes.
                                    text = text + item.prompt.Replace("\"", "'") + ":  " + items[value - 1].Replace("\"", "'") + (!noCr ? "\r\n" : "|");
                                }
                                else
                                {
                                    text = text + item.prompt + ":  " + items[value - 1] + (!noCr ? "\r\n" : "|");
                                }
                            }
                        }
                        break;
                    case "listbox":
                        if (value > 0)
                        {
                            string[] items = item.items.Split(';');
                            if (!item.multiSelect)
                            {
                                if (value <= items.Length)
                                {
                                    text = text + item.prompt + ":  " + items[value - 1] + (!noCr ? "\r\n" : "|");
                                }
                            }
                            else
                            {
                                string multiValue = string.Empty;
                                for (int n = 0; n < items.Length; n++)
                                {
                                    // Tests bit n of value: with items "A;B;C" and value 5 (binary
                                    // 101), bits 0 and 2 are set, so A and C are chosen.
                                    if ((value % (int)Math.Pow(2, n + 1)) / (int)Math.Pow(2, n) == 1)
                                    {
                                        multiValue += items[n] + "; ";
                                    }
                                }
                                if (multiValue != string.Empty)
                                {
                                    // Drops the trailing "; " and adds a period, so the example
                                    // gives "prompt:  A; C." followed by the line end.
                                    text += item.prompt + ":  " + multiValue.Substring(0, multiValue.Length - 2) + (!noCr ? ".\r\n" : ".|");
                                }
                            }
                        }
                        break;
                    case "yesno":
                        // Only a value of exactly 1 adds "prompt  YES"; any other value adds
                        // nothing.
                        text = value != 1 ? text : text + item.prompt + "  YES" + (!noCr ? "\r\n" : "|");
                        break;
                    // Read-only boxes and unknown types add no text.
                    case "readonlybox":
                        break;
                    default:
                        break;
                }
            }
            return theForm;
        }
    }
}
