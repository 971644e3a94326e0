/*
 * Builds the concrete request body for one test run from a stored template, and loads alert
 * thresholds from the database. ChangePostDataWithParamAsync reads rb.PostDataDb and chooses a
 * path from the media type in rb.ContentType. It fills ${...} placeholders from the current date
 * and time, the host name, the name/value pairs in varList, or a cell of a CSV table kept in
 * _csvDic, with paramDataList naming the column and row mode and seq acting as the run counter.
 * Form types become name=value pairs joined by '&'. JSON becomes either a flat object or a filled
 * template. GetAlertSettingAsync maps APIRUN_ALERT_SETTING rows to AlertSetting objects; both
 * methods log errors raised inside their try blocks and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Backend.Models;
using Backend.Helpers.Quartz;
using Backend.Models.SystemDTO;
using RestBuilderDTO = Backend.Models.RestBuilderDTO;

namespace Backend.Repositories
{
    public partial class QuartzRepository : IQuartzRepository
    {
        #region "Excute test methods"
        /// <summary>
        /// Returns the filled body as a string. The caller passes seq, so Sequential mode can step
        /// through CSV rows from one call to the next. PostDataDb entries are colon-separated:
        /// field 0 is the parameter name, field 1 is the value or placeholder, and field 3 is
        /// compared with "파일" to separate CSV-backed entries from the rest. An entry whose field 1
        /// holds "${" and "}" needs at least four fields, and any other entry needs two. Otherwise
        /// the indexing throws IndexOutOfRangeException, which the catch logs and rethrows.
        /// </summary>
        public string ChangePostDataWithParamAsync(RestBuilder rb, List<RestBuilderDTO.ResponseVariable> varList, string paramDataList, int seq)
        {
            // The ArgumentException is raised before the try block opens, so it reaches the caller
            // without being logged by this method's catch.
            if (string.IsNullOrEmpty(rb.PostDataDb))
            {
                throw new ArgumentException("PostData가 없습니다.");
            }

            // Nothing assigns this for content types the switch does not handle, so the method
            // returns string.Empty for them.
            string resultData = string.Empty;

            // Used only by the flat JSON path, to hold the name:value entries split from
            // PostDataDb.
            List<string> objList = new List<string>();
            // Collects the comma-separated specs from paramDataList. It is created once per call
            // and never cleared, so everything appended during the call stays in it.
            List<string> orgList = new List<string>();

            // Holds the placeholder name found between "${" and "}" of the current entry.
            string variableString = string.Empty;
            // Declared outside every loop, so it keeps the last substitution from an earlier entry
            // until another one overwrites it.
            string replacedText = string.Empty;

            // Receives the CSV table for a name from _csvDic.TryGetValue and is read only after a
            // successful lookup.
            DataTable dt;
            // A new Random is made per call. Random mode draws with Next(1, rowCount), which
            // yields values from 1 to rowCount - 1, so that draw never lands on row 0.
            Random random = new Random();
            int listIndex = 0;
            // setIndex keeps the seq used by a Sequential or Random pick, so a SameLine spec later
            // in the same call can reuse it. It starts at 0.
            int setIndex = 0;

            // The timestamps are captured once at the start, so every placeholder in one body
            // receives the same date and time. They are formatted from local time, for example
            // date as yyyy-MM-dd and time as HH:mm:ss.
            string curDate = string.Format("{0:yyyy-MM-dd}", DateTime.Now);
            string curTime = string.Format("{0:HH:mm:ss}", DateTime.Now);
            string curDateTime = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
            // Dns.GetHostName returns the name of the machine running this code; string.Format
            // only converts it to a string.
            string hostName = string.Format("{0}", System.Net.Dns.GetHostName());

            // StringBuilder 초기화
            StringBuilder sb = new StringBuilder();

            // GetPostDataWithParam
            try
            {
                // 다중 파라미터
                var contentType = rb.ContentType;
                // Drops media-type parameters after ';', so "application/json; charset=utf-8"
                // becomes "application/json". The switch below compares the result exactly and
                // case-sensitively, so a value in other casing or with a space before ';' falls to
                // default. A null ContentType throws here, and the catch logs it.
                if (contentType.Contains(';'))
                {
                    contentType = contentType.Split(';')[0];
                }

                // Each case builds the body text in sb and sets resultData. Every case shares the
                // timestamps, the Random instance and the seq counter declared above.
                switch (contentType)
                {
                    // Form-encoded bodies are written as name=value pairs separated by '&', in the
                    // same order as the entries in PostDataDb.
                    case "application/x-www-form-urlencoded":
                        // A comma marks several entries, and each one is handled on its own. A
                        // comma inside a value also splits it, because there is no quoting.
                        if (rb.PostDataDb!.Contains(','))
                        {
                            // 다중 파라미터 ==> SeqNo, time=${curTime}, datetime=${curDateTime}, hostname=${hostname}, fileName=fileValue:파일:opened.csv:1:Sequential, 파라미터 or Random or SameLine
                            string[] objArray = rb.PostDataDb.Split(',');
                            // A plain for loop over the entries, so a break inside the file branch
                            // below leaves this loop as well.
                            for (int i = 0; i < objArray.Length; i++)
                            {
                                string replaceTxt = objArray[i];
                                // Example: "time:${curTime}:x:y" splits on ':' into time,
                                // ${curTime}, x, y. Field 1 has a placeholder and field 3 is not
                                // "파일", so this branch fills it. Because of &&, field 3 is read
                                // only when field 1 contains both "${" and "}".
                                if (replaceTxt.Split(':')[1].Contains("${") && replaceTxt.Split(':')[1].Contains("}") && replaceTxt.Split(':')[3] != "파일")
                                {
                                    // Takes the text between the first "${" and the first "}". For
                                    // "${curTime}", IndexOf("${") is 0, so the start is 2;
                                    // IndexOf("}") is 9, so the length is 9 - 2 = 7, giving
                                    // "curTime". Text around the placeholder, such as
                                    // "id-${hostname}", survives because Replace swaps only the
                                    // token.
                                    variableString = replaceTxt.Split(':')[1].Substring(replaceTxt.Split(':')[1].IndexOf("${") + 2, replaceTxt.Split(':')[1].IndexOf("}") - (replaceTxt.Split(':')[1].IndexOf("${") + 2));
                                    // Built-in names are checked first. The name from field 0 is
                                    // written as it stands, and neither side of the pair is
                                    // URL-encoded here.
                                    if (variableString == "curDate")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curDate);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curTime")
                                    {
                                        // Only the placeholder token inside field 1 is replaced,
                                        // so a prefix or suffix around ${curTime} stays in the
                                        // value.
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curTime);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curDateTime")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curDateTime);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "hostname")
                                    {
                                        // The match is case-sensitive, so only "hostname" in lower
                                        // case is filled here; "hostName" falls through to the
                                        // varList lookup.
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", hostName);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    // variables
                                    if (varList.Count > 0)
                                    {
                                        // Each varList entry whose VariableName equals the
                                        // placeholder appends its own pair. Duplicate names
                                        // therefore produce duplicate pairs, and a variable named
                                        // like a built-in adds a second pair for the same field.
                                        // If neither a built-in nor a variable matches, the entry
                                        // adds nothing.
                                        foreach (var variable in varList)
                                        {
                                            if (variableString == variable.VariableName)
                                            {
                                                replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", variable.VariableValue);
                                                sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                            }
                                        }
                                    }

                                    // Because replacedText survives across entries, this logs
                                    // whenever any substitution earlier in the call has set it,
                                    // even if this entry matched nothing.
                                    if (!string.IsNullOrEmpty(replacedText))
                                    {
                                        _logger.Info("ChangePostDataWithParamAsync variableString : " + variableString + " , replacedText : " + replacedText);
                                    }

                                }
                                else if (replaceTxt.Split(':')[1].Contains("${") && replaceTxt.Split(':')[1].Contains("}") && replaceTxt.Split(':')[3] == "파일")
                                {
                                    // 파라미터 1개 ==> SeqNo, fileName=fileValue:파일:opened.csv:1:Sequential 
                                    if (paramDataList.Contains(','))
                                    {
                                        // Each comma-separated part of paramDataList is one spec.
                                        // The first spec whose leading colon field equals the
                                        // entry name is used.
                                        string[] paramArray = paramDataList.Split(',');
                                        foreach (string param in paramArray)
                                        {
                                            // The entry name serves both to choose the spec and as
                                            // the key of the table in _csvDic. An entry with no
                                            // matching spec or no loaded table appends nothing.
                                            if (replaceTxt.Split(':')[0] == param.Split(':')[0] && _csvDic.TryGetValue(replaceTxt.Split(':')[0], out dt))
                                            {
                                                if (param.Split(':')[4] == "Sequential")
                                                {
                                                    // Sequential wraps the counter into the table's
                                                    // range: seq 7 with 5 rows becomes 2. seq is the
                                                    // parameter itself, so the wrapped value carries
                                                    // into later entries of this call.
                                                    seq %= dt.Rows.Count;
                                                }
                                                else
                                                {
                                                    // Any mode other than Sequential takes a random row
                                                    // from 1 to rowCount - 1, and that row also replaces
                                                    // seq for the rest of the call.
                                                    seq = random.Next(1, dt.Rows.Count);
                                                }
                                                // The column comes from field 3 of the spec split on
                                                // ';' and counts from 1, so "1" reads column 0. A
                                                // field that is not a number makes int.Parse throw
                                                // FormatException.
                                                sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], dt.Rows[seq][int.Parse(param.Split(';')[3]) - 1].ToString()));
                                                // Stops at the first matching spec, so only one pair
                                                // is written for this entry.
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With a single spec there is nothing to split on ',', so
                                        // that spec is compared directly with the entry name.
                                        if (replaceTxt.Split(':')[0] == paramDataList.Split(':')[0] && _csvDic.TryGetValue(replaceTxt.Split(':')[0], out dt))
                                        {
                                            if (paramDataList.Split(':')[4] == "Sequential")
                                            {
                                                seq %= dt.Rows.Count;
                                            }
                                            else
                                            {
                                                seq = random.Next(1, dt.Rows.Count);
                                            }
                                            sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], dt.Rows[seq][int.Parse(paramDataList.Split(';')[3]) - 1].ToString()));
                                            // This break is inside the for loop over PostDataDb
                                            // entries. Once a single-spec entry is filled, the
                                            // entries after it are not appended.
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A literal entry writes fields 0 and 1 unchanged, so
                                    // "SeqNo:42" gives "SeqNo=42". Anything after a second ':' in
                                    // the value is not included.
                                    sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0].ToString(), replaceTxt.Split(':')[1].ToString()));
                                }
                            }

                            // Cuts exactly one character, the '&' left after the last pair.
                            // resultData is then set again from the same builder after this
                            // if/else.
                            resultData = sb.ToString().Substring(0, sb.ToString().Length - 1);
                        }
                        else
                        {
                            // 파라미터 1개 ==> SeqNo, time=${curTime}, datetime=${curDateTime}, hostname=${hostname}
                            if (rb.PostDataDb.Split(':')[1].Contains("${") && rb.PostDataDb.Split(':')[1].Contains("}") && rb.PostDataDb.Split(':')[3] != "파일")
                            {
                                // Same extraction as the multi-entry path, but the whole
                                // PostDataDb is treated as one entry.
                                variableString = rb.PostDataDb.Split(':')[1].Substring(rb.PostDataDb.Split(':')[1].IndexOf("${") + 2, rb.PostDataDb.Split(':')[1].IndexOf("}") - (rb.PostDataDb.Split(':')[1].IndexOf("${") + 2));
                                if (variableString == "curDate")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curDate);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "curTime")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curTime);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "curDateTime")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curDateTime);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "hostname")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", hostName);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                // variables
                                if (varList.Count > 0)
                                {
                                    // As above, every varList match appends another pair for the
                                    // same name.
                                    foreach (var variable in varList)
                                    {
                                        if (variableString == variable.VariableName)
                                        {
                                            replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", variable.VariableValue);
                                            sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                        }
                                    }
                                }

                                // Logs the substitution for the single entry, if any was made.
                                if (!string.IsNullOrEmpty(replacedText))
                                {
                                    _logger.Info("ChangePostDataWithParamAsync variableString : " + variableString + " , replacedText : " + replacedText);
                                }

                            }
                            // 파라미터 1개 ==> SeqNo, fileName=fileValue:파일:opened.csv:1:Sequential 
                            else if (rb.PostDataDb.Split(':')[1].Contains("${") && rb.PostDataDb.Split(':')[1].Contains("}") && rb.PostDataDb.Split(':')[3] == "파일")
                            {
                                // The single-entry file branch gathers every spec into orgList and
                                // then scans it for a match.
                                if (paramDataList.Contains(','))
                                {
                                    string[] orgArray = paramDataList.Split(',');
                                    foreach (string org in orgArray)
                                    {
                                        orgList.Add(org);
                                    }
                                }
                                else
                                {
                                    // 파라미터 1개
                                    orgList.Add(paramDataList);
                                }
                                // The first spec that passes the test below supplies the cell, and
                                // the break then ends the scan.
                                foreach (string org in orgList)
                                {
                                    // orgName is the spec's text before its first ';'. The
                                    // condition compares it with the text before the first ':',
                                    // and the table is looked up by the PostDataDb entry name
                                    // rather than by the spec.
                                    string orgName = org.Split(';')[0];
                                    if (orgName == org.Split(':')[0] && _csvDic.TryGetValue(rb.PostDataDb.Split(':')[0], out dt))
                                    {
                                        if (org.Split(':')[4] == "Sequential")
                                        {
                                            // Sequential stores the wrapped position in listIndex
                                            // and records seq in setIndex for a later SameLine
                                            // spec.
                                            listIndex = seq % dt.Rows.Count;
                                            setIndex = seq;
                                        }
                                        else if (org.Split(';')[4] == "Random")
                                        {
                                            // Random draws a position from 1 to rowCount - 1 into
                                            // listIndex.
                                            listIndex = random.Next(1, dt.Rows.Count);
                                            setIndex = seq;
                                        }
                                        else if (paramDataList.Split(';')[4] == "SameLine")
                                        {
                                            // SameLine reuses setIndex recorded by an earlier
                                            // Sequential or Random spec, wrapped into range.
                                            // setIndex is 0 when no such spec has run yet.
                                            listIndex = setIndex % dt.Rows.Count;
                                        }

                                        // Appends the PostDataDb name with the cell at row seq, in
                                        // the 1-based column given by field 3 of the spec split on
                                        // ';'.
                                        sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], dt.Rows[seq][int.Parse(org.Split(';')[3]) - 1].ToString()));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A single entry without a placeholder becomes one literal
                                // name=value pair.
                                sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0].ToString(), rb.PostDataDb.Split(':')[1].ToString()));
                            }
                        }

                        // TrimEnd removes every trailing '&', so a value that itself ends in '&'
                        // loses it too. This line also sets the result for the multi-entry path,
                        // replacing the Substring result with the same text.
                        resultData = sb.ToString().TrimEnd('&');
                        break;

                    // Multipart bodies go through the same parsing as form-urlencoded and come out
                    // as the same '&'-joined name=value text.
                    case "multipart/form-data":
                        if (rb.PostDataDb!.Contains(','))
                        {
                            // 다중 파라미터 ==> SeqNo, time=${curTime}, datetime=${curDateTime}, hostname=${hostname}, fileName=fileValue:파일:opened.csv:1:Sequential, 파라미터 or Random or SameLine
                            string[] objArray = rb.PostDataDb.Split(',');
                            for (int i = 0; i < objArray.Length; i++)
                            {
                                string replaceTxt = objArray[i];
                                // Same three-way split per entry: built-in or variable
                                // placeholder, CSV-backed "파일" entry, or literal pair.
                                if (replaceTxt.Split(':')[1].Contains("${") && replaceTxt.Split(':')[1].Contains("}") && replaceTxt.Split(':')[3] != "파일")
                                {
                                    // Placeholder name extraction identical to the urlencoded
                                    // path, with the same worked example.
                                    variableString = replaceTxt.Split(':')[1].Substring(replaceTxt.Split(':')[1].IndexOf("${") + 2, replaceTxt.Split(':')[1].IndexOf("}") - (replaceTxt.Split(':')[1].IndexOf("${") + 2));
                                    if (variableString == "curDate")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curDate);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curTime")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curTime);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curDateTime")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", curDateTime);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "hostname")
                                    {
                                        replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", hostName);
                                        sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                    }
                                    // variables
                                    if (varList.Count > 0)
                                    {
                                        // Matching variables append one pair each, in varList
                                        // order.
                                        foreach (var variable in varList)
                                        {
                                            if (variableString == variable.VariableName)
                                            {
                                                replacedText = replaceTxt.Split(':')[1].Replace("${" + variableString + "}", variable.VariableValue);
                                                sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], replacedText));
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(replacedText))
                                    {
                                        _logger.Info("ChangePostDataWithParamAsync variableString : " + variableString + " , replacedText : " + replacedText);
                                    }
                                }
                                else if (replaceTxt.Split(':')[1].Contains("${") && replaceTxt.Split(':')[1].Contains("}") && replaceTxt.Split(':')[3] == "파일")
                                {
                                    // 파라미터 1개 ==> SeqNo, fileName=fileValue:파일:opened.csv:1:Sequential 
                                    if (paramDataList.Contains(','))
                                    {
                                        string[] paramArray = paramDataList.Split(',');
                                        foreach (string param in paramArray)
                                        {
                                            // Spec and table are both found by the entry name, as
                                            // in the urlencoded path.
                                            if (replaceTxt.Split(':')[0] == param.Split(':')[0] && _csvDic.TryGetValue(replaceTxt.Split(':')[0], out dt))
                                            {
                                                if (param.Split(':')[4] == "Sequential")
                                                {
                                                    // seq is wrapped in place and stays wrapped for
                                                    // later entries.
                                                    seq %= dt.Rows.Count;
                                                }
                                                else
                                                {
                                                    // The random row from 1 to rowCount - 1 becomes the
                                                    // new seq.
                                                    seq = random.Next(1, dt.Rows.Count);
                                                }
                                                // The cell at row seq and the 1-based column from
                                                // the spec is written as the value.
                                                sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], dt.Rows[seq][int.Parse(param.Split(';')[3]) - 1].ToString()));
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (replaceTxt.Split(':')[0] == paramDataList.Split(':')[0] && _csvDic.TryGetValue(replaceTxt.Split(':')[0], out dt))
                                        {
                                            if (paramDataList.Split(':')[4] == "Sequential")
                                            {
                                                seq %= dt.Rows.Count;
                                            }
                                            else
                                            {
                                                seq = random.Next(1, dt.Rows.Count);
                                            }
                                            sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0], dt.Rows[seq][int.Parse(paramDataList.Split(';')[3]) - 1].ToString()));
                                            // Leaves the loop over entries, as in the urlencoded
                                            // path.
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Literal pairs are copied from fields 0 and 1.
                                    sb.Append(string.Format("{0}={1}&", replaceTxt.Split(':')[0].ToString(), replaceTxt.Split(':')[1].ToString()));
                                }
                            }

                            // Drops the final '&'. The TrimEnd after the if/else then recomputes
                            // the result from the builder.
                            resultData = sb.ToString().Substring(0, sb.ToString().Length - 1);
                        }
                        else
                        {
                            // 파라미터 1개 ==> SeqNo, time=${curTime}, datetime=${curDateTime}, hostname=${hostname}
                            if (rb.PostDataDb.Split(':')[1].Contains("${") && rb.PostDataDb.Split(':')[1].Contains("}") && rb.PostDataDb.Split(':')[3] != "파일")
                            {
                                // The whole PostDataDb is one entry here, parsed the same way.
                                variableString = rb.PostDataDb.Split(':')[1].Substring(rb.PostDataDb.Split(':')[1].IndexOf("${") + 2, rb.PostDataDb.Split(':')[1].IndexOf("}") - (rb.PostDataDb.Split(':')[1].IndexOf("${") + 2));
                                if (variableString == "curDate")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curDate);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "curTime")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curTime);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "curDateTime")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", curDateTime);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                else if (variableString == "hostname")
                                {
                                    replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", hostName);
                                    sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                }
                                // variables
                                if (varList.Count > 0)
                                {
                                    foreach (var variable in varList)
                                    {
                                        if (variableString == variable.VariableName)
                                        {
                                            replacedText = rb.PostDataDb.Split(':')[1].Replace("${" + variableString + "}", variable.VariableValue);
                                            sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], replacedText));
                                        }
                                    }
                                }

                                if (!string.IsNullOrEmpty(replacedText))
                                {
                                    _logger.Info("ChangePostDataWithParamAsync variableString : " + variableString + " , replacedText : " + replacedText);
                                }
                            }
                            // 파라미터 1개 ==> SeqNo, fileName=fileValue:파일:opened.csv:1:Sequential, formFileName=fileValue:formFile:11.jpg
                            else if (rb.PostDataDb.Split(':')[1].Contains("${") && rb.PostDataDb.Split(':')[1].Contains("}") && rb.PostDataDb.Split(':')[3] == "파일")
                            {
                                if (paramDataList.Contains(','))
                                {
                                    string[] orgArray = paramDataList.Split(',');
                                    foreach (string org in orgArray)
                                    {
                                        orgList.Add(org);
                                    }
                                }
                                else
                                {
                                    // 파라미터 1개
                                    orgList.Add(paramDataList);
                                }
                                // The first matching spec decides the single pair written, as in
                                // the urlencoded single-entry path.
                                foreach (string org in orgList)
                                {
                                    string orgName = org.Split(';')[0];
                                    if (orgName == org.Split(':')[0] && _csvDic.TryGetValue(rb.PostDataDb.Split(':')[0], out dt))
                                    {
                                        if (org.Split(':')[4] == "Sequential")
                                        {
                                            listIndex = seq % dt.Rows.Count;
                                            setIndex = seq;
                                        }
                                        else if (org.Split(';')[4] == "Random")
                                        {
                                            listIndex = random.Next(1, dt.Rows.Count);
                                            setIndex = seq;
                                        }
                                        else if (paramDataList.Split(';')[4] == "SameLine")
                                        {
                                            listIndex = setIndex % dt.Rows.Count;
                                        }

                                        // Value is the cell at row seq and the spec's 1-based
                                        // column.
                                        sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0], dt.Rows[seq][int.Parse(org.Split(';')[3]) - 1].ToString()));
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A single literal multipart entry is copied as name=value.
                                sb.Append(string.Format("{0}={1}&", rb.PostDataDb.Split(':')[0].ToString(), rb.PostDataDb.Split(':')[1].ToString()));
                            }
                        }

                        // Trailing '&' characters are stripped to form the result.
                        resultData = sb.ToString().TrimEnd('&');
                        break;

                    case "application/json":
                        // 파라미터가 복수 파라미터인지 단일 파라미터인지 구분
                        // {
                        //     "tagName": "${name}",
                        //     "cityName": "${bankName}",
                        //     "zipCode": "${zipCode}",
                        //     "roadAddress": "${address}",
                        //     "districtCode": "${fileValue:1}",
                        //     "latitude": "${curDate}",
                        //     "longitude": "${curDate}"
                        // }
                        bool isMultiParameter = !rb.PostDataDb.Contains('{') && !rb.PostDataDb.Contains('}') && !rb.PostDataDb.Contains('[') && !rb.PostDataDb.Contains(']');
                        // isMultiParameter is true when PostDataDb has no brace or bracket at all;
                        // it is then read as name:value entries and turned into a flat JSON
                        // object. Otherwise PostDataDb is treated as a ready template.
                        if (isMultiParameter)
                        {
                            // 다중 파라미터
                            // time=${curTime}, datetime=${curDateTime}, hostname=${hostname}, fileName=fileValue:파일:opened.csv:1:Sequential, 파라미터 or Random or SameLine
                            sb.Append("{ ");

                            // Entries are split on ',' into objList; a single entry is added as
                            // is.
                            if (rb.PostDataDb!.Contains(','))
                            {
                                string[] objArray = rb.PostDataDb.Split(',');
                                foreach (var obj in objArray)
                                {
                                    objList.Add(obj);
                                }
                            }
                            else
                            {
                                objList.Add(rb.PostDataDb);
                            }

                            // Each key writes one or more "name":"value" members, and each member
                            // is followed by a comma.
                            foreach (var key in objList)
                            {
                                // Same test as the form paths: field 1 holds a placeholder and
                                // field 3 is not "파일".
                                if (key.Split(':')[1].Contains("${") && key.Split(':')[1].Contains("}") && key.Split(':')[3] != "파일")
                                {
                                    // Unlike the form paths, the name is taken from index 2
                                    // onward, so field 1 must start with "${". For "${curDate}",
                                    // IndexOf("}") is 9, so Substring(2, 7) gives "curDate".
                                    variableString = key.Split(':')[1].Substring(2, key.Split(':')[1].IndexOf("}") - 2);
                                    if (variableString == "curDate")
                                    {
                                        replacedText = key.Split(':')[1].Replace("${" + variableString + "}", curDate);
                                        // Every value, including numeric ones, is written as a
                                        // JSON string in double quotes.
                                        sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curTime")
                                    {
                                        replacedText = key.Split(':')[1].Replace("${" + variableString + "}", curTime);
                                        sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "curDateTime")
                                    {
                                        replacedText = key.Split(':')[1].Replace("${" + variableString + "}", curDateTime);
                                        sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], replacedText));
                                    }
                                    else if (variableString == "hostname")
                                    {
                                        replacedText = key.Split(':')[1].Replace("${" + variableString + "}", hostName);
                                        sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], replacedText));
                                    }
                                    // variables
                                    if (varList.Count > 0)
                                    {
                                        // A matching variable writes its own member, so a name
                                        // that also matches a built-in produces two members with
                                        // the same key.
                                        foreach (var variable in varList)
                                        {
                                            if (variableString == variable.VariableName)
                                            {
                                                replacedText = key.Split(':')[1].Replace("${" + variableString + "}", variable.VariableValue);
                                                sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], replacedText));
                                            }
                                        }

                                        // In this path the substitution is logged only when
                                        // varList is not empty.
                                        if (!string.IsNullOrEmpty(replacedText))
                                        {
                                            _logger.Info("ChangePostDataWithParamAsync variableString : " + variableString + " , replacedText : " + replacedText);
                                        }
                                    }
                                }
                                else if (key.Split(':')[1].Contains("${") && key.Split(':')[1].Contains("}") && key.Split(':')[3] == "파일")
                                {
                                    // 파라미터 1개 ==> SeqNo, fileName=fileValue:파일:opened.csv:1:Sequential 
                                    if (paramDataList.Contains(','))
                                    {
                                        string[] orgArray = paramDataList.Split(',');
                                        foreach (string org in orgArray)
                                        {
                                            orgList.Add(org);
                                        }
                                    }
                                    else
                                    {
                                        // 파라미터 1개
                                        orgList.Add(paramDataList);
                                    }
                                    foreach (string org in orgList)
                                    {
                                        string orgName = org.Split(';')[0];
                                        // Same spec test as the form paths, with the table looked
                                        // up by the key's name.
                                        if (orgName == org.Split(':')[0] && _csvDic.TryGetValue(key.Split(':')[0], out dt))
                                        {
                                            // In this path the mode is read from field 4 of the
                                            // spec split on ';'.
                                            if (org.Split(';')[4] == "Sequential")
                                            {
                                                listIndex = seq % dt.Rows.Count;
                                                setIndex = seq;
                                            }
                                            else if (org.Split(';')[4] == "Random")
                                            {
                                                listIndex = random.Next(1, dt.Rows.Count);
                                                setIndex = seq;
                                            }
                                            else if (org.Split(';')[4] == "SameLine")
                                            {
                                                listIndex = setIndex % dt.Rows.Count;
                                            }

                                            // There is no break here, so every matching spec in
                                            // orgList writes a member for this key.
                                            sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], dt.Rows[seq][int.Parse(org.Split(';')[3]) - 1].ToString()));
                                        }
                                    }
                                }
                                else
                                {
                                    // A literal key writes its field 1 unchanged as the string
                                    // value.
                                    sb.Append(string.Format("\"{0}\":\"{1}\",", key.Split(':')[0], key.Split(':')[1]));
                                }



                                // Recomputed after every key: the trailing comma is cut and " }"
                                // is appended, so "{ "a":"1","b":"2"," becomes { "a":"1","b":"2"
                                // }. The builder keeps its commas, so only the value from the last
                                // key remains.
                                resultData = sb.ToString().Substring(0, sb.ToString().Length - 1) + " }";
                            }
                        }
                        else if ((rb.PostDataDb.Contains('{') && rb.PostDataDb.Contains('}')) || (rb.PostDataDb.Contains('[') && rb.PostDataDb.Contains(']')))
                        {
                            // csv랑 변수, 기타일때
                            // fnc_name=named_items&zoom=1&category_id=4&pt_ver=31&Data=[{tagName:${name},cityName:${bankName},zipCode:${zipCode},roadAddress:${address},districtCode:${fileValue:1},latitude:${curDate},longitude:${curDate}}]}
                            if (rb.PostDataDb.Contains("${") && rb.PostDataDb.Contains("}"))
                            {
                                // A template with placeholders is filled spec by spec from
                                // paramDataList, one Replace pass per spec.
                                if (paramDataList.Contains(','))
                                {
                                    string[] orgArray = paramDataList.Split(',');
                                    foreach (string org in orgArray)
                                    {
                                        orgList.Add(org);
                                    }
                                }
                                else
                                {
                                    orgList.Add(paramDataList);
                                }
                                foreach (string org in orgList)
                                {
                                    string orgName = org.Split(';')[0];
                                    // Specs named curDate, curTime, curDateTime or hostname run a
                                    // chain of Replace calls on PostDataDb, each keyed by the
                                    // current variableString.
                                    if (orgName == "curDate" || orgName == "curTime" || orgName == "curDateTime" || orgName == "hostname")
                                    {
                                        replacedText = rb.PostDataDb.Replace("${" + variableString + "}", curDate).Replace("${" + variableString + "}", curTime).Replace("${" + variableString + "}", curDateTime).Replace("${" + variableString + "}", hostName);
                                    }

                                    // variables
                                    if (varList.Count > 0)
                                    {
                                        foreach (var variable in varList)
                                        {
                                            if (variableString == variable.VariableName)
                                            {
                                                if (!string.IsNullOrEmpty(replacedText))
                                                {
                                                    // A variable match continues from the earlier
                                                    // replacedText when there is one and otherwise
                                                    // starts from PostDataDb. In both cases every
                                                    // backslash is removed from the result, so a \"
                                                    // sequence becomes a bare quote.
                                                    replacedText = replacedText.Replace("${" + variableString + "}", variable.VariableValue).Replace(@"\", string.Empty);
                                                }
                                                else
                                                {
                                                    replacedText = rb.PostDataDb.Replace("${" + variableString + "}", variable.VariableValue).Replace(@"\", string.Empty);
                                                }
                                            }
                                        }
                                    }

                                    // csv
                                    if (_csvDic.TryGetValue(orgName, out dt))
                                    {
                                        // A spec whose name keys a loaded CSV table sets the row
                                        // mode with the same Sequential, Random and SameLine rules
                                        // as above.
                                        if (org.Split(';')[4] == "Sequential")
                                        {
                                            listIndex = seq % dt.Rows.Count;
                                            setIndex = seq;
                                        }
                                        else if (org.Split(';')[4] == "Random")
                                        {
                                            listIndex = random.Next(1, dt.Rows.Count);
                                            setIndex = seq;
                                        }
                                        else if (org.Split(';')[4] == "SameLine")
                                        {
                                            listIndex = setIndex % dt.Rows.Count;
                                        }

                                        // Starts again from the unmodified PostDataDb, so
                                        // replacedText then holds only this table substitution.
                                        // The column comes from field 3 of paramDataList split on
                                        // ';'.
                                        replacedText = rb.PostDataDb.Replace("${" + orgName + "}", dt.Rows[seq][int.Parse(paramDataList.Split(';')[3]) - 1].ToString());
                                    }
                                }
                                // The filled template is whatever replacedText holds after the
                                // last spec; it stays empty if no spec made a substitution.
                                resultData = replacedText;
                            }
                            else
                            {
                                // json
                                if (_csvDic.TryGetValue("Json", out dt))
                                {
                                    // Without placeholders, a table stored under the key "Json"
                                    // supplies whole bodies, and its row is chosen by the mode in
                                    // field 4 of paramDataList.
                                    if (paramDataList.Split(';')[4] == "Sequential")
                                    {
                                        seq %= dt.Rows.Count;
                                        setIndex = seq;
                                    }
                                    else if (paramDataList.Split(';')[4] == "Random")
                                    {
                                        // Random replaces seq with a row from 1 to rowCount - 1.
                                        seq = random.Next(1, dt.Rows.Count);
                                        setIndex = seq;
                                    }
                                    else if (paramDataList.Split(';')[4] == "SameLine")
                                    {
                                        // setIndex has not been set anywhere on this path, so
                                        // SameLine gives 0 % rowCount, which is row 0.
                                        seq = setIndex % dt.Rows.Count;
                                    }

                                    // The chosen DataRow is converted with ToString to become the
                                    // body.
                                    resultData = dt.Rows[seq].ToString()!;
                                }
                                else
                                {
                                    // With no "Json" table, the stored template is returned
                                    // exactly as written.
                                    resultData = rb.PostDataDb;
                                }
                            }
                        }
                        break;

                    // Unhandled content types leave resultData empty, so the method returns
                    // string.Empty.
                    default:
                        // other contentType
                        break;
                }
            }
            catch (Exception ex)
            {
                // ?? binds looser than +, so this logs the inner exception's message alone when
                // there is one, and otherwise the outer message followed by the stack trace.
                _logger.Error("ChangePostDataWithParamAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                // throw; keeps the original stack trace, so callers receive the same exception
                // after it has been logged.
                throw;
            }

            return resultData;
        }

        /// <summary>
        /// Reads every row of APIRUN_ALERT_SETTING with no filter or ordering and maps each row to
        /// an AlertSetting. hostListEnabled only adds ALERT_HOST_LIST to the select list.
        /// connectionString goes straight to MySqlDbConnectForQuartz.
        /// </summary>
        public async Task<List<AlertSetting>> GetAlertSettingAsync(string connectionString, bool hostListEnabled)
        {
            _logger.Info("GetAlertSettingAsync : Started");

            List<AlertSetting> modelList = new();

            try
            {
                // The column order here fixes the index order read below: 0 type, 1 name, 2
                // enabled, 3 duration, 4 warning, 5 critical. Any new column must come after these
                // six or the mapping shifts.
                string statement = "SELECT ALERT_TYPE, ALERT_NAME, ALERT_ENABLED, ALERT_DURATION, ALERT_WARNING, ALERT_CRITICAL";

                if (hostListEnabled)
                {
                    // Appended after the six fixed columns, so it sits at index 6 of each row.
                    statement += $", ALERT_HOST_LIST";
                }

                // The FROM clause is added last, after the optional column, so the select list
                // stays well formed either way.
                statement += $" FROM APIRUN_ALERT_SETTING";

                _logger.Info("GetAlertSettingAsync statement : {statement}", statement);

                // The using blocks dispose the connection and the result table even when Dt
                // throws.
                using (var dc = new MySqlDbConnectForQuartz(connectionString))
                {
                    using (var dt = await dc.Dt(statement))
                    {
                        // An empty table leaves modelList empty, so the method returns an empty
                        // list rather than null.
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Every value is kept as a string. Convert.ToString-style handling
                                // is not used: row[i].ToString() on a database NULL yields an
                                // empty string.
                                AlertSetting model = new()
                                {
                                    AlertType = row[0].ToString(),
                                    AlertName = row[1].ToString(),
                                    AlertEnabled = row[2].ToString(),
                                    AlertDuration = row[3].ToString(),
                                    AlertWarning = row[4].ToString(),
                                    AlertCritical = row[5].ToString()
                                };
                                modelList.Add(model);
                            }
                        }
                    }
                }

                _logger.Info("GetAlertSettingAsync : Ended");
            }
            catch (Exception ex)
            {
                // Logs in the same format as the body builder, then rethrows with the original
                // stack.
                _logger.Error("GetAlertSettingAsync Error : " + (ex.InnerException?.Message ?? ex.Message + "\r\n" + ex.StackTrace));
                throw;
            }

            // Rows appear in the order the database returned them.
            return modelList;
        }
        #endregion
    }
}
