/*
 * Reads and writes CSV files of accounting items, roles and users. TryImportFromCsv and
 * TryExportToCsv handle the file, the choice of separator, cancellation polling and errors.
 * Delegates passed in by the caller turn one line into one object, or one object into one line.
 * Export always writes a leading "sep=," line, with comma as the field separator and semicolon as
 * the list separator. Import honours such a line; otherwise it tries the culture's list separator
 * when the first line fails. The converters split lines with InterpretLine, which uses the Visual
 * Basic TextFieldParser, so a quoted field may contain separators.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;

using De.DorraRo;
using De.DorraRo.Model;

using Microsoft.VisualBasic.FileIO;

namespace De.DalnoVel
{
    /// <summary>
    /// Tools for importing/exporting.
    /// </summary>
    public static class LantavoImportExportTools
    {
        /// <summary>
        /// Field separator for every export and the import default; GetOtherSeparator derives the
        /// secondary separator from it.
        /// </summary>
        private const char FIRST_SEPARATOR = ',';
        /// <summary>
        /// List separator written between feature or role names inside a single field on export.
        /// </summary>
        private const char SECOND_SEPARATOR = ';';
        /// <summary>
        /// Quote wrapped around exported fields that contain a separator; InterpretLine reads these
        /// back because it enables quoted fields.
        /// </summary>
        private const string ESCAPE = "\"";

        /// <summary>
        /// Try import from csv file.
        /// </summary>
        /// <param name="path">file path of csv file.</param>
        /// <param name="items">The output items if retrun value is true.</param>
        /// <param name="canceled">If the operation was canceled. Returns always false if no callback function is passed.</param>
        /// <param name="warning">If some items are skipped because of wrong data. True if any skipped, otherwise false.</param>
        /// <param name="cancelOperationCallback">The callback to invoke to decide if the current operation should be skipped.</param>
        /// <param name="convertFromLine">Action to convert a line from csv file to type TItem.</param>
        /// <returns>True if the operation was completed successfully, i.e., operation was not canceled and no exception occurred.</returns>
        public static bool TryImportFromCsv<TItem>(string path, out IReadOnlyList<TItem> items, out bool canceled, out bool warning, Func<bool> cancelOperationCallback, Func<string, char, char, Tuple<TItem, bool>> convertFromLine)
        {
            // Only the converter is mandatory and it is checked before the file is touched, so a
            // missing delegate throws instead of returning false; a bad path is instead caught
            // below as a failed import.
            if (convertFromLine == null)
            {
                throw new ArgumentNullException("convertFromLine");
            }

            // The out parameters are set before the try, so they hold defined values on every exit
            // path.
            canceled = false;
            bool error = false;
            // Items collect in a private list that is handed out only at the end, so the out
            // parameter never sees a partly filled list.
            List<TItem> decodedItems = new List<TItem>();
            warning = false;
            LantavoTracer.TraceInfo("Try import from file '{0}'.", path);

            try
            {
                // The using block closes the file before the success check, even when the loop
                // breaks for cancellation or an exception escapes.
                using (StreamReader sr = File.OpenText(path))
                {
                    // Comma is assumed until a header or a failed first line says otherwise;
                    // GetOtherSeparator then yields semicolon as the list separator.
                    char separator = FIRST_SEPARATOR;
                    char otherSeparator = GetOtherSeparator(separator);
                    string s;

                    // first marks the first physical line; it is cleared at the end of every pass,
                    // including a pass that read a sep= header, so the culture fallback below can
                    // only run when that very line is data.
                    bool first = true;
                    while (!sr.EndOfStream)
                    {
                        s = sr.ReadLine();

                        // A header is recognised only on the first line, needs at least five
                        // characters and an exact, case-sensitive "sep=" prefix. For example,
                        // "sep=;" sets separator ';' and other separator ','. A line that is
                        // exactly "sep=" is too short and is handed to the converter as data.
                        if (first && (s.Length > 4) && s.StartsWith("sep=", StringComparison.Ordinal))
                        {
                            // Specification of Excel CSV format. First char after = is the separator char.
                            separator = s[4];
                            // The header line itself produces no item.
                            otherSeparator = GetOtherSeparator(separator);
                        }
                        else
                        {
                            // Convert the line.
                            Tuple<TItem, bool> resultTuple = convertFromLine(s, separator, otherSeparator);

                            // If no item was decoded as first line, try the other separator.
                            if (first && (resultTuple.Item1 == null))
                            {
                                // Runs when the converter rejected the first data line: the first
                                // character of the current culture's list separator is tried
                                // instead. For example, a culture with ";" gives separator ';' and
                                // other separator ','. The separator chosen here then applies to
                                // all later lines. If the culture also uses ',', the same
                                // conversion is simply repeated.
                                separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];
                                otherSeparator = GetOtherSeparator(separator);
                                resultTuple = convertFromLine(s, separator, otherSeparator);
                            }

                            // The converter must return a non-null tuple, because a null tuple
                            // throws and fails the whole import through the catch. Lines with a
                            // null item are dropped without setting warning; only the Item2 flags
                            // of accepted lines are ORed into warning.
                            if (resultTuple.Item1 != null)
                            {
                                // Decoding successful
                                decodedItems.Add(resultTuple.Item1);

                                // Warning status.
                                warning |= resultTuple.Item2;
                            }
                        }

                        // Check if the operation should be canceled.
                        if ((cancelOperationCallback != null) && cancelOperationCallback())
                        {
                            // Cancellation is polled once per line, after that line is processed,
                            // so the last line read is still decoded; the partial list is
                            // discarded below in any case.
                            canceled = true;
                            break;
                        }

                        first = false;
                    }
                }
            }

            catch (Exception exc)
            {
                // Any exception ends the import, whether from opening or reading the file or
                // thrown by the converter, and every item decoded so far is dropped.
                error = true;
                LantavoTracer.TraceError("Could not import from file '{0}'. Error message: {1}.", path, exc.MessageAndType());
            }

            // Clear items in case of an error of cancellation
            bool success = !error && !canceled;
            // Callers get either the complete list or null: items is null whenever the return
            // value is false.
            if (!success)
            {
                decodedItems = null;
            }

            items = decodedItems;
            // The null-conditional count reports 0 when the list was discarded.
            LantavoTracer.TraceInfo("Try import from file '{0}' returns {1}. canceled = {2}. ({3} items)", path, success, canceled, items?.Count ?? 0);
            return success;
        }

        /// <summary>
        /// Try export to csv file.
        /// </summary>
        /// <param name="path">file path of csv file.</param>
        /// <param name="items">The export items.</param>
        /// <param name="canceled">If the operation was canceled. Returns always false if no callback function is passed.</param>
        /// <param name="cancelOperationCallback">The callback to invoke to decide if the current operation should be skipped.</param>
        /// <param name="convertToLine">Action to convert a item to a csv line.</param>
        /// <returns>True if the operation was completed successfully, i.e., operation was not canceled and no exception occurred.</returns>
        public static bool TryExportToCsv<TItem>(string path, IEnumerable<TItem> items, out bool canceled, Func<bool> cancelOperationCallback, Func<TItem, char, char, string> convertToLine)
        {
            // As in the importer, only the converter is required; a null items sequence counts as
            // empty and produces a file holding only the header line.
            if (convertToLine == null)
            {
                throw new ArgumentNullException("convertToLine");
            }

            canceled = false;
            bool error = false;
            // The sequence is copied to a list once, so the count can be traced before writing and
            // the loop runs over that copy.
            List<TItem> itemsList = items != null ? items.ToList() : new List<TItem>();
            LantavoTracer.TraceInfo("Try export to file '{0}'. ({1} items)", path, itemsList.Count);

            try
            {
                // File.CreateText overwrites any existing file at the path; the writer is disposed
                // before the delete below runs.
                using (StreamWriter sw = File.CreateText(path))
                {
                    // This is the header TryImportFromCsv recognises, so an exported file
                    // re-imports with comma fields and semicolon lists whatever the reader's
                    // culture.
                    sw.WriteLine("sep=" + FIRST_SEPARATOR.ToString());

                    string line;
                    foreach (var item in itemsList)
                    {
                        // Exports always use comma and semicolon; both are passed so that
                        // converters can decide which fields need quoting and how to join list
                        // values.
                        line = convertToLine(item, FIRST_SEPARATOR, SECOND_SEPARATOR);
                        // A null line means the converter could not convert the item; that item is
                        // skipped without failing the export.
                        if (line != null)
                        {
                            sw.WriteLine(line);
                        }

                        // Check if the operation should be canceled.
                        if ((cancelOperationCallback != null) && cancelOperationCallback())
                        {
                            // Checked after each item, so a cancel leaves a partial file, which is
                            // deleted below.
                            canceled = true;
                            break;
                        }
                    }
                }
            }

            catch (Exception exc)
            {
                // Any exception from creating or writing the file, or thrown by the converter,
                // marks the export as failed.
                error = true;
                LantavoTracer.TraceError("Could not export to file '{0}'. Error message: {1}.", path, exc.MessageAndType());
            }

            // Delete file in case of an error of cancellation
            bool success = !error && !canceled;
            // On failure or cancel the file is deleted so that no partial export remains; a failed
            // delete is only traced and does not change the return value.
            if (!success)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceError("Could not delete export file '{0}'. Error message: {1}.", path, exc.MessageAndType());
                }
            }

            LantavoTracer.TraceInfo("Try export to file '{0}' returns {1}. canceled = {2}.", path, success, canceled);
            return success;
        }

        /// <summary>
        /// Builds a seven-column line: display name, server secret, server salt, password, active
        /// flag, client secret and client salt, joined by firstSeparator. Binary values are written
        /// as hex. Text fields are quoted only if they contain either separator. The method returns
        /// null for a null item, or when an ArgumentNullException occurs while building the fields;
        /// the export loop then skips that item.
        /// </summary>
        public static string ConvertAccountingItemToLine(LantavoAccountingItem item, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (item != null)
            {
                try
                {
                    List<string> fields = new List<string>();
                    fields.Add(EscapeField(item.DisplayName, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(item.ServerAuthenticationSecret.ByteArrayToHex());
                    fields.Add(item.ServerAuthenticationSalt.ByteArrayToHex());
                    // A null password is written as an empty field, which
                    // ConvertAccountingItemFromLine reads back as an empty string.
                    fields.Add(EscapeField(item.Password ?? string.Empty, firstSeparator, secondSeparator, ESCAPE));
                    // bool.ToString gives "True" or "False", which bool.TryParse accepts again on
                    // import.
                    fields.Add(item.IsActive.ToString());
                    fields.Add(item.ClientAuthenticationSecret.ByteArrayToHex());
                    fields.Add(item.ClientAuthenticationSalt.ByteArrayToHex());
                    // The field order must match the indices read in
                    // ConvertAccountingItemFromLine; for example, index 4 is the active flag in
                    // both.
                    line = string.Join(firstSeparator.ToString(), fields);
                }

                catch (ArgumentNullException exc)
                {
                    LantavoTracer.TraceError("Could not export to item '{0}'. Error message: {1}.", item.DisplayName, exc.MessageAndType());
                }
            }

            return line;
        }

        /// <summary>
        /// Try to convert a accounting item from a csv line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="firstSeparator">The first separator.</param>
        /// <param name="secondSeparator">The second separator.</param>
        /// <returns>The accounting item, if sucessfully decoded, else null. Second item: warning of accounting item, e.g., some features were not found.</returns>
        public static Tuple<LantavoAccountingItem, bool> ConvertAccountingItemFromLine(string line, char firstSeparator, char secondSeparator)
        {
            // The item may be created and partly filled before a failure; success decides at the
            // end whether it is returned or replaced by null.
            LantavoAccountingItem accountingItem = null;
            bool success = false;

            if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.", firstSeparator);
            }
            else
            {
                // Interpret all fields of the line.
                string[] fields = InterpretLine(line, firstSeparator);
                // InterpretLine returns null when the parser finds no record in the line, and that
                // case lands in the last else branch.
                if (fields != null)
                {
                    // Three widths are accepted: 4 (name, server secret, server salt, password), 5
                    // (plus the active flag) and 7, the full export width. Trailing fields that
                    // are missing read as null through ElementAtOrDefault and are skipped.
                    if ((fields.Length == 4) || (fields.Length == 5) || (fields.Length == 7))
                    {
                        // Read display name.
                        string fieldValue = fields.ElementAtOrDefault(0);

                        // A missing or whitespace-only name rejects the whole line.
                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                            try
                            {
                                // Create the accounting item object.
                                accountingItem = new LantavoAccountingItem();

                                // Set display name
                                accountingItem.DisplayName = fieldValue.Trim();

                                // Read server authentication secret.
                                fieldValue = fields.ElementAtOrDefault(1);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    // Hex text is trimmed before conversion; an empty column
                                    // leaves the property unset.
                                    accountingItem.ServerAuthenticationSecret = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read server authentication salt.
                                fieldValue = fields.ElementAtOrDefault(2);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    accountingItem.ServerAuthenticationSalt = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read password
                                accountingItem.Password = fields.ElementAtOrDefault(3);

                                // Check if not empty.
                                if (string.IsNullOrWhiteSpace(accountingItem.Password))
                                {
                                    // A present password is taken untrimmed; a blank or missing
                                    // one becomes an empty string, never null.
                                    accountingItem.Password = string.Empty;
                                }

                                // Read active state.
                                fieldValue = fields.ElementAtOrDefault(4);
                                // A missing flag counts as active, as in a 4-column line;
                                // bool.TryParse ignores case, so "false" gives false and "FALSE"
                                // does too.
                                bool isActive = true;
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    if (!bool.TryParse(fieldValue, out isActive))
                                    {
                                        // TryParse writes false on failure, so the active default
                                        // is restored here; for example, "no" gives an active
                                        // item.
                                        isActive = true;
                                    }
                                }
                                accountingItem.IsActive = isActive;

                                // Read client authentication secret.
                                fieldValue = fields.ElementAtOrDefault(5);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    accountingItem.ClientAuthenticationSecret = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read client authentication salt.
                                fieldValue = fields.ElementAtOrDefault(6);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    accountingItem.ClientAuthenticationSalt = fieldValue.Trim().HexStringToBytes();
                                }

                                // Reached only when no conversion threw; any exception leaves
                                // success false, so the half-built item is discarded.
                                success = true;
                            }
                            catch (FormatException exc)
                            {
                                // All three handlers only trace, so one bad column drops this line
                                // without stopping the import.
                                LantavoTracer.TraceException(exc);
                            }
                            catch (ArgumentOutOfRangeException exc)
                            {
                                LantavoTracer.TraceException(exc);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning(
                                "Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}",
                                firstSeparator,
                                line.FlatLine());
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning(
                            "Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}",
                            firstSeparator,
                            line.FlatLine(),
                            fields.Length);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", line.FlatLine());
                }
            }

            // Clear in case of error.
            if (!success)
            {
                accountingItem = null;
            }

            // The warning flag is always false here, so accounting imports never raise
            // TryImportFromCsv's warning.
            return new Tuple<LantavoAccountingItem, bool>(accountingItem, false);
        }

        /// <summary>
        /// Convert a role to a csv line.
        /// </summary>
        /// <param name="role">The role object.</param>
        /// <param name="firstSeparator">The first separator.</param>
        /// <param name="secondSeparator">The second separator.</param>
        /// <returns>The converted string, or null in case of an error.</returns>
        public static string ConvertRoleToLine(LantavoRole role, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (role != null)
            {
                try
                {
                    List<string> fields = new List<string>();
                    // Three columns: name, active flag, and the feature names joined by
                    // secondSeparator in the third column.
                    fields.Add(EscapeField(role.DisplayName, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(role.IsActive.ToString());
                    // With the default separators, features A and B give "A;B";
                    // ConvertRoleFromLine splits that column with the same separator.
                    string featuresLine = string.Join(secondSeparator.ToString(), role.Features.Select(x => x.DisplayName));
                    fields.Add(featuresLine);

                    // Returns null for a null role, or when an ArgumentNullException occurs while
                    // building the fields; the export loop then skips that role.
                    line = string.Join(firstSeparator.ToString(), fields);
                }

                catch (ArgumentNullException exc)
                {
                    LantavoTracer.TraceError("Could not export to role '{0}'. Error message: {1}.", role.DisplayName, exc.MessageAndType());
                }
            }

            return line;
        }

        /// <summary>
        /// Try to convert a role from a csv line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="firstSeparator">The first separator.</param>
        /// <param name="secondSeparator">The second separator.</param>
        /// <param name="findFeatureByName">Method to find a feature by display name.</param>
        /// <returns>The role, if sucessfully decoded, else null. Second item: warning of role, e.g., some features were not found.</returns>
        public static Tuple<LantavoRole, bool> ConvertRoleFromLine(
            string line,
            char firstSeparator,
            char secondSeparator,
            Func<string, LantavoFeature> findFeatureByName)
        {
            // The role is built in place and replaced by null at the end unless success was set.
            LantavoRole role = null;
            bool success = false;

            // A missing feature lookup is reported as an undecodable line instead of being thrown,
            // so every line of such an import is rejected.
            if (findFeatureByName == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because the feature finder is null. Separator: '{0}'.", firstSeparator);
            }
            else if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.", firstSeparator);
            }
            else
            {
                // Interpret all fields of the line.
                string[] fields = InterpretLine(line, firstSeparator);
                if (fields != null)
                {
                    // Only the exact three-column layout written by ConvertRoleToLine is accepted.
                    if (fields.Length == 3)
                    {
                        // Read display name.
                        string fieldValue = fields.ElementAtOrDefault(0);

                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                            try
                            {
                                // Create the role object.
                                role = new LantavoRole();

                                // Set display name
                                role.DisplayName = fieldValue.Trim();

                                // Read active state.
                                fieldValue = fields.ElementAtOrDefault(1);
                                // Same active default as for accounting items: a missing or
                                // unparsable flag means active.
                                bool isActive = true;
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    if (!bool.TryParse(fieldValue, out isActive))
                                    {
                                        isActive = true;
                                    }
                                }
                                role.IsActive = isActive;

                                // Read features.
                                fieldValue = fields.ElementAtOrDefault(2);
                                // An empty feature column gives a role with no features, and the
                                // role is still accepted.
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    // Names go to the lookup untrimmed; for example, "A; B" split
                                    // on ';' looks up "A" and " B".
                                    var featureNames = fieldValue.Split(secondSeparator).ToList();
                                    foreach (var featureName in featureNames)
                                    {
                                        var feature = findFeatureByName(featureName);
                                        if (feature != null)
                                        {
                                            role.Features.Add(feature);
                                        }
                                        else
                                        {
                                            // An unknown feature is only traced; it neither fails
                                            // the line nor sets the warning, which this method
                                            // always returns as false.
                                            LantavoTracer.TraceWarning("Feature '{0}' not found.", featureName);
                                        }
                                    }
                                }

                                success = true;
                            }
                            catch (FormatException exc)
                            {
                                LantavoTracer.TraceException(exc);
                            }
                            catch (ArgumentOutOfRangeException exc)
                            {
                                LantavoTracer.TraceException(exc);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning(
                                "Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}",
                                firstSeparator,
                                line.FlatLine());
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning(
                            "Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}",
                            firstSeparator,
                            line.FlatLine(),
                            fields.Length);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", line.FlatLine());
                }
            }

            // Clear in case of error.
            if (!success)
            {
                role = null;
            }

            return new Tuple<LantavoRole, bool>(role, false);
        }

        /// <summary>
        /// Convert a user to a csv line.
        /// </summary>
        /// <param name="user">The user object.</param>
        /// <param name="firstSeparator">The first separator.</param>
        /// <param name="secondSeparator">The second separator.</param>
        /// <returns>The converted string, or null in case of an error.</returns>
        public static string ConvertUserToLine(LantavoUser user, char firstSeparator, char secondSeparator)
        {
            string line = null;

            if (user != null)
            {
                try
                {
                    List<string> fields = new List<string>();
                    // Fourteen columns, in the order ConvertUserFromLine reads them: name, server
                    // secret, server salt, password, email, first name, last name, language, card
                    // number, card flag, client secret, client salt, active flag and role names.
                    fields.Add(EscapeField(user.DisplayName, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(user.ServerAuthenticationSecret.ByteArrayToHex());
                    fields.Add(user.ServerAuthenticationSalt.ByteArrayToHex());
                    // A null password, email, language or card number is written as an empty
                    // field.
                    fields.Add(EscapeField(user.Password ?? string.Empty, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(EscapeField(user.Email ?? string.Empty, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(EscapeField(user.FirstName, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(EscapeField(user.LastName, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(EscapeField(user.Language ?? string.Empty, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(EscapeField(user.CardNumber ?? string.Empty, firstSeparator, secondSeparator, ESCAPE));
                    fields.Add(user.AllowAuthenticateByCard.ToString());
                    fields.Add(user.ClientAuthenticationSecret.ByteArrayToHex());
                    fields.Add(user.ClientAuthenticationSalt.ByteArrayToHex());
                    fields.Add(user.IsActive.ToString());

                    // The role names form one list column; for example, roles Admin and User give
                    // "Admin;User".
                    string rolesLine = string.Join(secondSeparator.ToString(), user.Roles.Select(x => x.DisplayName));
                    fields.Add(rolesLine);
                    // Returns null for a null user, or when an ArgumentNullException occurs while
                    // building the fields; the export loop then skips that user.
                    line = string.Join(firstSeparator.ToString(), fields);
                }

                catch (ArgumentNullException exc)
                {
                    LantavoTracer.TraceError("Could not export to user '{0}'. Error message: {1}.", user.DisplayName, exc.MessageAndType());
                }
            }

            return line;
        }

        /// <summary>
        /// Try to convert a user from a csv line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="firstSeparator">The first separator.</param>
        /// <param name="secondSeparator">The second separator.</param>
        /// <param name="findRoleByName">Method to find a role by display name.</param>
        /// <returns>The user, if sucessfully decoded, else null. Second item: warning of user, e.g., some roles were not found.</returns>
        public static Tuple<LantavoUser, bool> ConvertUserFromLine(
            string line,
            char firstSeparator,
            char secondSeparator,
            Func<string, LantavoRole> findRoleByName)
        {
            LantavoUser user = null;
            bool success = false;
            // Unlike the accounting and role decoders, this one reports a warning when a named
            // role cannot be found.
            bool warning = false;

            if (findRoleByName == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because the role finder is null. Separator: '{0}'.", firstSeparator);
            }
            else if (line == null)
            {
                LantavoTracer.TraceWarning("Line couldn't be decoded, because it is null. Separator: '{0}'.", firstSeparator);
            }
            else
            {
                // Interpret all fields of the line.
                string[] fields = InterpretLine(line, firstSeparator);
                if (fields != null)
                {
                    // Two widths are accepted: 10 columns (up to the card flag) and 14, the full
                    // export layout. In the 10-column form, the client secret, client salt, active
                    // flag and roles are absent and keep their defaults, so the user receives the
                    // fallback role below.
                    if ((fields.Length == 10) || (fields.Length == 14))
                    {
                        // Read display name.
                        string fieldValue = fields.ElementAtOrDefault(0);

                        if (!string.IsNullOrWhiteSpace(fieldValue))
                        {
                            try
                            {
                                // Create the user object.
                                user = new LantavoUser();

                                // Set display name
                                user.DisplayName = fieldValue.Trim();

                                // Read server authentication secret.
                                fieldValue = fields.ElementAtOrDefault(1);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    // Hex columns are trimmed and converted; a blank column leaves
                                    // the property unset.
                                    user.ServerAuthenticationSecret = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read server authentication salt.
                                fieldValue = fields.ElementAtOrDefault(2);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.ServerAuthenticationSalt = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read password
                                user.Password = fields.ElementAtOrDefault(3);

                                // Check if not empty.
                                if (string.IsNullOrWhiteSpace(user.Password))
                                {
                                    user.Password = string.Empty;
                                }

                                // Read email.
                                fieldValue = fields.ElementAtOrDefault(4);
                                // Optional text columns are trimmed; a blank column leaves the
                                // property untouched rather than setting it to empty.
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.Email = fieldValue.Trim();
                                }

                                // Read first name.
                                fieldValue = fields.ElementAtOrDefault(5);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.FirstName = fieldValue.Trim();
                                }

                                // Read last name.
                                fieldValue = fields.ElementAtOrDefault(6);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.LastName = fieldValue.Trim();
                                }

                                // Read language.
                                fieldValue = fields.ElementAtOrDefault(7);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.Language = fieldValue.Trim();
                                }

                                // Read card number.
                                fieldValue = fields.ElementAtOrDefault(8);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.CardNumber = fieldValue.Trim();
                                }

                                // Read allow authenticate by card.
                                fieldValue = fields.ElementAtOrDefault(9);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    // Unlike the active flag, this uses Convert.ToBoolean, which
                                    // throws FormatException for text other than true or false,
                                    // for example "yes"; that rejects the whole line.
                                    user.AllowAuthenticateByCard = Convert.ToBoolean(fieldValue.Trim(), CultureInfo.InvariantCulture);
                                }

                                // Read client authentication secret.
                                fieldValue = fields.ElementAtOrDefault(10);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.ClientAuthenticationSecret = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read client authentication salt.
                                fieldValue = fields.ElementAtOrDefault(11);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    user.ClientAuthenticationSalt = fieldValue.Trim().HexStringToBytes();
                                }

                                // Read active state.
                                fieldValue = fields.ElementAtOrDefault(12);
                                // A missing or unparsable active flag means active; TryParse
                                // writes false on failure, so the default is restored.
                                bool isActive = true;
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    if (!bool.TryParse(fieldValue, out isActive))
                                    {
                                        isActive = true;
                                    }
                                }
                                user.IsActive = isActive;

                                // Read roles.
                                fieldValue = fields.ElementAtOrDefault(13);
                                if (!string.IsNullOrWhiteSpace(fieldValue))
                                {
                                    // Role names are looked up untrimmed, exactly as split.
                                    var roleNames = fieldValue.Split(secondSeparator).ToList();
                                    foreach (var roleName in roleNames)
                                    {
                                        var role = findRoleByName(roleName);
                                        if (role != null)
                                        {
                                            user.Roles.Add(role);
                                        }
                                        else
                                        {
                                            // A missing role sets the warning but keeps the line;
                                            // the user still counts if another role resolved or
                                            // the fallback role exists.
                                            warning = true;
                                            LantavoTracer.TraceWarning("Role '{0}' not found.", roleName);
                                        }
                                    }
                                }

                                // Check if one role is assigned.
                                if (!user.Roles.Any())
                                {
                                    // A user with no resolved role gets the role found under the
                                    // name "User". This covers an empty roles column, the
                                    // 10-column form, and a column where every name was unknown.
                                    var userRole = findRoleByName("User");
                                    if (userRole != null)
                                    {
                                        user.Roles.Add(userRole);
                                    }
                                    else
                                    {
                                        LantavoTracer.TraceThisCannotHappen("User role not found, i.e., no role found for name '{0}'.", "User");
                                    }
                                }

                                // A user is accepted only with at least one role, so the line is
                                // rejected when even the fallback lookup finds nothing.
                                success = user.Roles.Any();
                            }
                            catch (FormatException exc)
                            {
                                LantavoTracer.TraceException(exc);
                            }
                            catch (ArgumentOutOfRangeException exc)
                            {
                                LantavoTracer.TraceException(exc);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning(
                                "Line couldn't be decoded, because there is no display name. Separator: '{0}'. Line: {1}",
                                firstSeparator,
                                line.FlatLine());
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning(
                            "Line couldn't be decoded, because an unexpected count of columns ({2}) was detected. Separator: '{0}'. Line: {1}",
                            firstSeparator,
                            line.FlatLine(),
                            fields.Length);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Line couldn't be decoded: '{0}'.", line.FlatLine());
                }
            }

            // Clear in case of error.
            if (!success)
            {
                user = null;
            }

            // The warning is returned even when the user is null; in that case TryImportFromCsv
            // drops the line and ignores the flag.
            return new Tuple<LantavoUser, bool>(user, warning);
        }

        /// <summary>
        /// Combine the path.
        /// </summary>
        /// <param name="databaseDirectory">The database directory of the organization.</param>
        /// <param name="fileBaseName">The base file name.</param>
        /// <param name="fileNameSuffix">Optional suffix added after the file name part before the extension.</param>
        /// <returns>The path.</returns>
        public static string Combine(string databaseDirectory, string fileBaseName, string fileNameSuffix)
        {
            string fileName;
            // A null suffix keeps the base name as it is; otherwise the suffix goes before the
            // extension, so "users.csv" with "backup" becomes "users_backup.csv". An empty suffix
            // is not null and gives "users_.csv".
            if (fileNameSuffix == null)
            {
                fileName = fileBaseName;
            }
            else
            {
                fileName = Path.GetFileNameWithoutExtension(fileBaseName) + "_" + fileNameSuffix + Path.GetExtension(fileBaseName);
            }

            // Path.Combine joins the directory and the file name with the platform's directory
            // separator.
            return Path.Combine(databaseDirectory, fileName);
        }

        private static string EscapeField(string field, char[] separators)
        {
            // Check if the field contains any separator.
            bool escapeNecessary = false;
            foreach (char separator in separators)
            {
                if (field.Contains(separator))
                {
                    escapeNecessary = true;
                    break;
                }
            }

            // If necessary, enclose the field in quotes.
            if (!escapeNecessary)
            {
                return field;
            }

            return ESCAPE + field + ESCAPE;
        }

        /// <summary>
        /// Quotes a field only when it contains either separator. With ',' and ';', "Smith, J" is
        /// written inside quotes while "Smith" stays bare. Contains is called on field directly, so
        /// field must not be null.
        /// </summary>
        private static string EscapeField(string field, char firstSeparator, char secondSeparator, string escape)
        {
            // Check if the field contains any separator.
            bool escapeNecessary = field.Contains(firstSeparator) || field.Contains(secondSeparator);

            // If necessary, enclose the field in quotes.
            if (!escapeNecessary)
            {
                return field;
            }

            return escape + field + escape;
        }

        /// <summary>
        /// Interpret a line, i.e., the fields of a line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="fieldSeparator">The field separator.</param>
        /// <returns>The resulting fields of the line, or null if the line is invalid.</returns>
        private static string[] InterpretLine(string line, char fieldSeparator)
        {
            string[] fields = null;

            // The line is wrapped in a StringReader so that TextFieldParser applies its quote
            // handling to a single line the caller already read.
            using (var parser = new TextFieldParser(new StringReader(line)))
            {
                // With quoted fields enabled, a separator inside quotes stays part of the field,
                // matching EscapeField. An unclosed quote makes ReadFields throw; the converters
                // call this outside their try blocks, so that exception ends the whole import in
                // TryImportFromCsv.
                parser.HasFieldsEnclosedInQuotes = true;

                // Set the separator - should be only one.
                parser.SetDelimiters(fieldSeparator.ToString());

                // The loop keeps the last record parsed. A single line holds at most one record,
                // and fields stays null when the parser finds no data.
                while (!parser.EndOfData)
                {
                    fields = parser.ReadFields();
                }
            }

            return fields;
        }

        /// <summary>
        /// Get the other separator.
        /// </summary>
        /// <param name="separator">The separator.</param>
        /// <returns>The other separator. The character ',' for any separator different a comma, otherwise ';'.</returns>
        private static char GetOtherSeparator(char separator)
        {
            // Comma maps to semicolon, and any other character maps to comma; for example, ';' or
            // a tab gives ','. The result reaches the converters as their secondSeparator.
            return separator != FIRST_SEPARATOR ? FIRST_SEPARATOR : SECOND_SEPARATOR;
        }
    }
}
