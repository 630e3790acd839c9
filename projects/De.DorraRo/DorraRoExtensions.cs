namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Exceptions;
    using Localization;

    /// <summary>
    /// Class that contains extension methods that are useful in the context of the LANTAVO project.
    /// </summary>
    public static class DorraRoExtensions
    {
        /// <summary>
        /// Extension method for ObservableCollections of <see cref="MidaNorInfo"/> objects 
        /// to insert new <see cref="MidaNorInfo"/>s based on the Key property.
        /// When using this method to insert new <see cref="MidaNorInfo"/>s into a collection, 
        /// it must be assured that each new <see cref="MidaNorInfo"/> object is inserted
        /// position which corresponds to the ascending sort order of the Keys.
        /// </summary>
        /// <param name="collection"><see cref="ObservableCollection{MidaNorInfo}"/> into which the Mailbox should be inserted</param>
        /// <param name="mailbox">new <see cref="MidaNorInfo"/> that should be inserted into the collection</param>
        public static void InsertMailboxInfo(this ObservableCollection<MidaNorInfo> collection, MidaNorInfo mailbox)
        {
            // Uses the default sort key of MidaNorInfo, so the collection must already be
            // ordered by that same key for the insert position to be right.
            InsertMailboxInfo(collection, mailbox, MidaNorInfo.CreateSortKey);
        }

        /// <summary>
        /// Extension method for ObservableCollections of <see cref="MidaNorInfo"/> objects 
        /// to insert new <see cref="MidaNorInfo"/>s based on the key which is generated 
        /// by an anonymous function. When using this method to insert new 
        /// <see cref="MidaNorInfo"/>s into a collection, it must be assured that each new 
        /// <see cref="MidaNorInfo"/> object is inserted position which corresponds to the 
        /// ascending sort order of the keys.
        /// </summary>
        /// <param name="collection"><see cref="ObservableCollection{MidaNorInfo}"/> into which the Mailbox should be inserted</param>
        /// <param name="mailbox">new <see cref="MidaNorInfo"/> that should be inserted into the collection</param>
        /// <param name="createSortKeyFunction">anonymous function that creates a sort key string for an <see cref="MidaNorInfo"/> object</param>
        public static void InsertMailboxInfo(this ObservableCollection<MidaNorInfo> collection, MidaNorInfo mailbox, Func<MidaNorInfo, string> createSortKeyFunction)
        {
            // All three arguments are checked before the try block, so null arguments surface as
            // ArgumentNullException and are not wrapped into LantavoSortKeyException.
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            if (mailbox == null)
            {
                throw new ArgumentNullException("mailbox");
            }

            if (createSortKeyFunction == null)
            {
                throw new ArgumentNullException("createSortKeyFunction");
            }

            // Keys are compared with string.Compare, which uses the current culture, so the
            // resulting order can differ between cultures.
            string mailboxKey = string.Empty;

            try
            {
                // This method can raise an exception if the sort key 
                // couldn't be generated (due to a ManagedException for 
                // instance)!
                mailboxKey = createSortKeyFunction(mailbox);

                // The loop repeats the search when the collection changes between IndexOf and
                // Insert. It has no retry limit, so it runs until one insert succeeds.
                bool insertOperationComplete = false;

                while (!insertOperationComplete)
                {
                    // Get the first object in the collection with a mailboxKey 
                    // greater than that of the new mailbox object.
                    MidaNorInfo firstGreaterMailbox = collection.FirstOrDefault(x => string.Compare(createSortKeyFunction(x), mailboxKey) > 0);
                    // Null means no key in the collection is strictly greater, and this also
                    // covers an empty collection. A mailbox whose key equals existing keys is
                    // therefore placed after them, which keeps insertion order among equal keys.
                    if (firstGreaterMailbox == null)
                    {
                        // It takes place after all other mailboxes, we can 
                        // simply call "Add".
                        collection.Add(mailbox);

                        insertOperationComplete = true;
                    }
                    else
                    {
                        // Get the index of the found mailbox object.
                        int index = collection.IndexOf(firstGreaterMailbox);

                        // An index of -1 means the found mailbox disappeared after FirstOrDefault.
                        // Nothing is inserted in that case and the loop searches again.
                        if (index != -1)
                        {
                            try
                            {
                                // The mailbox takes place before the found 
                                // mailbox, so we can insert it at its place.
                                collection.Insert(index, mailbox);

                                insertOperationComplete = true;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // This can happen when the mailbox object was part of 
                                // the collection at the moment when we called the 
                                // IndexOf method, but was removed from the collection 
                                // in the meantime (before we called the Insert method).
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from this block is traced and rethrown as LantavoSortKeyException,
                // including ones thrown by the collection itself and not only by the key function.
                LantavoTracer.TraceException(ex, "The createSortKeyFunction function raised an exception. The insert operation couldn't be completed.");

                // Throw an LantavoSortKeyException with the original inner exception
                throw new LantavoSortKeyException(ex);
            }
        }

        /// <summary>
        /// Extension method for ObservableCollections of <see cref="MidaNorInfo"/> objects 
        /// to update the position of an already existing <see cref="MidaNorInfo"/> object 
        /// based on the Key property, e.g. when there was a change of a key property used to sort the 
        /// collection.
        /// </summary>
        /// <param name="collection"><see cref="ObservableCollection{MidaNorInfo}"/> into which the Mailbox should be inserted</param>
        /// <param name="mailbox"><see cref="MidaNorInfo"/> which position should be updated</param>
        /// <returns>true in case of success, else false</returns>
        public static bool UpdateMailboxPosition(this ObservableCollection<MidaNorInfo> collection, MidaNorInfo mailbox)
        {
            return UpdateMailboxPosition(collection, mailbox, MidaNorInfo.CreateSortKey);
        }

        /// <summary>
        /// Extension method for ObservableCollections of <see cref="MidaNorInfo"/> objects 
        /// to update the position of an already existing <see cref="MidaNorInfo"/> object 
        /// based on the key which is generated by an anonymous function.
        /// </summary>
        /// <param name="collection"><see cref="ObservableCollection{MidaNorInfo}"/> into which the Mailbox should be inserted</param>
        /// <param name="mailbox"><see cref="MidaNorInfo"/> which position should be updated</param>
        /// <param name="createSortKeyFunction">anonymous function that creates a sort key string for an <see cref="MidaNorInfo"/> object</param>
        /// <returns>true in case of success, else false</returns>
        public static bool UpdateMailboxPosition(this ObservableCollection<MidaNorInfo> collection, MidaNorInfo mailbox, Func<MidaNorInfo, string> createSortKeyFunction)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            if (mailbox == null)
            {
                throw new ArgumentNullException("mailbox");
            }

            if (createSortKeyFunction == null)
            {
                throw new ArgumentNullException("createSortKeyFunction");
            }

            // A mailbox that is not in the collection is reported through the false return value,
            // never through an exception.
            if (!collection.Contains(mailbox))
            {
                LantavoTracer.TraceException("Can't update the position of the mailbox object, because it isn't in the collection.");

                return false;
            }

            try
            {
                string mailboxKey = createSortKeyFunction(mailbox);

                bool moveOperationComplete = false;

                int failedAttempts = 0;

                while (!moveOperationComplete && failedAttempts < 10)
                {
                    // Get the first object in the collection with a mailboxKey 
                    // greater than that of the updated mailbox object.
                    MidaNorInfo firstGreaterMailbox = collection.FirstOrDefault(x => string.Compare(createSortKeyFunction(x), mailboxKey) > 0);

                    // nbrOfChanges is a signed distance: positive moves the mailbox toward the end
                    // and negative moves it toward the start.
                    int nbrOfChanges = 0;

                    // Get the current index of the updated mailbox.
                    int updatedMailboxIndex = collection.IndexOf(mailbox);

                    // Check if updated mailbox has not been found in the collection.
                    // This can happen if the updated mailbox object was part of 
                    // the collection at the moment when we called the 
                    // IndexOf method, but was removed from the collection 
                    // in the meantime.
                    if (updatedMailboxIndex == -1)
                    {
                        LantavoTracer.TraceException("Can't update the position of the mailbox object, because it isn't in the collection.");

                        return false;
                    }

                    if (firstGreaterMailbox == null)
                    {
                        // It takes place after all other mailboxes, we have to move it 
                        // to the last position.
                        nbrOfChanges = collection.Count - 1 - updatedMailboxIndex;
                        if (nbrOfChanges == 0)
                        {
                            // mailbox takes place after all other mailboxes and 
                            // is already at the last position
                            return true;
                        }
                    }
                    else
                    {
                        // Get the index of the found mailbox object.
                        int greaterMailboxIndex = collection.IndexOf(firstGreaterMailbox);

                        if (greaterMailboxIndex == -1)
                        {
                            // This can happen if the found mailbox object was part of 
                            // the collection at the moment when we called the 
                            // IndexOf method, but was removed from the collection 
                            // in the meantime. We simply try again.
                            failedAttempts++;
                            continue;
                        }

                        // Calculate the nbrOfChanges value
                        if (updatedMailboxIndex < greaterMailboxIndex)
                        {
                            nbrOfChanges = greaterMailboxIndex - updatedMailboxIndex - 1;
                        }
                        else
                        {
                            nbrOfChanges = greaterMailboxIndex - updatedMailboxIndex;
                        }

                        if (nbrOfChanges == 0)
                        {
                            // mailbox is already at the correct position
                            return true;
                        }
                    }

                    // Check if there is really something to be changed.
                    if (nbrOfChanges != 0)
                    {
                        try
                        {
                            // Actually move the object in the collection.
                            if (LantavoNewToolsPortable.Move(collection, mailbox, nbrOfChanges, true, true) == false)
                            {
                                LantavoTracer.TraceException("Can't update the position of the mailbox object, because it isn't in the collection.");
                                return false;
                            }

                            moveOperationComplete = true;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // This can happen if the found mailbox object was part of 
                            // the collection at the moment when we called the 
                            // IndexOf method, but was removed from the collection 
                            // in the meantime. We simply try again.
                            failedAttempts++;
                            continue;
                        }
                    }
                }

                // Reached only after 10 failed retries, because every successful or settled path
                // has already returned or set moveOperationComplete.
                if (failedAttempts >= 10)
                {
                    LantavoTracer.TraceWarning("Tried {0} times to move the mailbox object without success.", failedAttempts);

                    return false;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "The createSortKeyFunction function raised an exception. The insert operation couldn't be completed.");

                // Throw an LantavoSortKeyException with the original inner exception
                throw new LantavoSortKeyException(ex);
            }

            return true;
        }

        /// <summary>
        /// Converts an Image object to a BitmapSource object.
        /// </summary>
        /// <param name="source">System.Drawing.Image object that should be converted</param>
        /// <returns>BitmapSource object that has been created from the Image object</returns>
        public static BitmapSource ToBitmapSource(this System.Drawing.Image source)
        {
            BitmapSource bitmapSource = null;
            // The Image is copied into a new Bitmap so the HBITMAP conversion can run on it; the
            // copy is disposed once the BitmapSource has been created.
            using (var bitmap = new System.Drawing.Bitmap(source))
            {
                bitmapSource = bitmap.ToBitmapSource();
            }

            return bitmapSource;
        }

        /// <summary>
        /// Converts a Bitmap object to a BitmapSource object.
        /// </summary>
        /// <param name="source">System.Drawing.Bitmap object that should be converted</param>
        /// <returns>BitmapSource object that has been created from the Image object</returns>
        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            BitmapSource bitmapSource = null;

            // GetHbitmap allocates a GDI object that the garbage collector never frees. The
            // finally block deletes it so the handle does not leak, even when the conversion
            // fails.
            IntPtr IntPtrBitmap = source.GetHbitmap();

            try
            {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(IntPtrBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Win32Exception)
            {
                // When the conversion fails with a Win32Exception, the method returns null instead
                // of throwing, so callers must handle a null result.
                bitmapSource = null;
            }
            finally
            {
                NativeMethods.DeleteObject(IntPtrBitmap);
            }

            return bitmapSource;
        }

        /// <summary>
        /// Calculates the hash for a byte array using the SHA512CryptoServiceProvider.
        /// </summary>
        /// <param name="buffer">byte array for which the hash should be calculated</param>
        /// <returns>byte array containing the hash</returns>
        public static byte[] CalculateHash(this byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            byte[] hash = null;
            using (var sha = new SHA512CryptoServiceProvider())
            {
                // A SHA-512 hash is always 64 bytes, and an empty input still produces a 64-byte
                // hash.
                hash = sha.ComputeHash(buffer);
            }

            return hash;
        }

        /// <summary>
        /// Converts an array of bytes to a hexadecimal string and removes all dashes.
        /// E.g. for the bytes { 0xac, 0x4e, 0xf1 } the ouput string will be "ac4ef1".
        /// </summary>
        /// <param name="buffer">array of bytes</param>
        /// <param name="replaceString">string that should be used to replace the dash that is normally generated by BitConverter.ToString</param>
        /// <param name="maxCharacters">maximum number of characters (can be used when generating the output string for huge byte arrays)</param>
        /// <returns>hexadecimal string</returns>
        public static string ByteArrayToHex(this byte[] buffer, string replaceString, int maxCharacters)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // BitConverter output is uppercase with dashes, for example "AC-4E-F1". That means
            // this overload gives "AC4EF1" with an empty replacement, not the lowercase form shown
            // in the summary.
            var result = BitConverter.ToString(buffer);
            // If replaceString is null the dashes are kept.
            if (replaceString != null)
            {
                result = result.Replace("-", replaceString);
            }

            // Truncation counts characters after the replacement. For example, "AC4EF1" with
            // maxCharacters 4 becomes "AC4E...". A value of 0 or less disables truncation.
            if (maxCharacters > 0 && maxCharacters < result.Length)
            {
                result = result.Substring(0, maxCharacters);
                result += "...";
            }

            return result;
        }

        /// <summary>
        /// Converts an array of bytes to a hexadecimal string and removes all dashes.
        /// E.g. for the bytes { 0xac, 0x4e, 0xf1 } the ouput string will be "ac4ef1".
        /// </summary>
        /// <param name="buffer">array of bytes</param>
        /// <returns>hexadecimal string</returns>
        public static string ByteArrayToHex(this byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // The output is uppercase: { 0xac, 0x4e, 0xf1 } gives "AC4EF1".
            return BitConverter.ToString(buffer).Replace("-", string.Empty);
        }

        /// <summary>
        /// Converts a hexadecimal string to an array of bytes.
        /// E.g. for the input string "ac4ef1" the resulting bytes will be { 0xac, 0x4e, 0xf1 }.
        /// </summary>
        /// <param name="hexString">hexadecimal string</param>
        /// <returns>array of bytes</returns>
        public static byte[] HexStringToBytes(this string hexString)
        {
            if (hexString == null)
            {
                throw new ArgumentNullException("hexString");
            }

            // An odd length is rejected because every byte needs exactly two characters. An empty
            // string yields an empty array.
            if ((hexString.Length & 1) != 0)
            {
                throw new ArgumentOutOfRangeException("hexString", hexString, "hexString must contain an even number of characters.");
            }

            var buffer = new byte[hexString.Length / 2];
            for (var i = 0; i < hexString.Length; i += 2)
            {
                // Upper and lower case digits are both accepted. A non-hex pair throws
                // FormatException.
                buffer[i / 2] = byte.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            return buffer;
        }

        /// <summary>
        /// Creates a list of enum values (in hexadecimal format) out of a code, e.g. if we get 0x0019 with
        /// splitCode = true and prefix = 'D' we'll return { "D-0001", "D-0008", "D-0010" }
        /// </summary>
        /// <param name="code">long (64 bit) value with the info for flags</param>
        /// <param name="prefix">char to be prefixed (e.g. 'D')</param>
        /// <param name="splitCode">boolean that indicates if every bit should be converted to its own value</param>
        /// <param name="hexFormat">format string for the hex conversion (e.g. "X" or "X4")</param>
        /// <returns>IList<string> containing the flag values</returns>
        private static IList<string> GetCodeList(long code, char prefix, bool splitCode, string hexFormat)
        {
            List<string> list = new List<string>();

            if (code != 0)
            {
                // With hexFormat "X4", prefix 'D' and value 8, this gives "(D-0008)". The
                // parentheses are removed later for localization keys but stay in the
                // non-localized output.
                string formatPattern = "({0}-{1:" + hexFormat + "})";

                if (splitCode)
                {
                    // Walks the value bit by bit: bitValue is the current bit, for
                    // example 0x19 gives 0x1, 0x8 and 0x10.
                    long remainingBits = code;
                    long bitValue = 1;
                    while (remainingBits != 0)
                    {
                        if (remainingBits % 2 != 0)
                        {
                            list.Add(LantavoNewToolsPortable.InvariantFormat(formatPattern, prefix, bitValue));
                        }
                        // >> is an arithmetic shift, so a negative code fills with sign bits and
                        // never reaches 0. This loop therefore only terminates for non-negative
                        // codes.
                        remainingBits >>= 1;
                        bitValue <<= 1;
                    }
                }
                else
                {
                    list.Add(LantavoNewToolsPortable.InvariantFormat(formatPattern, prefix, code));
                }
            }

            return list;
        }

        /// <summary>
        /// Method to add values representing an int64 into a message collection (e.g. into a List&lt;string&gt;
        /// or into the messages of an ApiResult.
        /// </summary>
        /// <param name="culture">culture used for the entries</param>
        /// <param name="messages">string collection into which the messages should be added</param>
        /// <param name="code">long (64 bit) value with the info for flags</param>
        /// <param name="prefix">char to be prefixed (e.g. 'D')</param>
        /// <param name="splitCode">boolean that indicates if every bit should be converted to its own value</param>
        /// <param name="localizationKeyPrefix">string that defines the localization key prefix</param>
        public static void AddLocalizedOpenApiCodeMessage(this System.Globalization.CultureInfo culture, ICollection<string> messages, long code, char prefix, bool splitCode = false, string localizationKeyPrefix = null)
        {
            if (messages == null)
            {
                throw new ArgumentNullException("messages");
            }

            // A null localizationKeyPrefix selects the plain code output; any other value,
            // including an empty string, selects lookup of localized strings.
            if (localizationKeyPrefix != null)
            {
                // Create the messages from the localized strings of the generated keys.
                foreach (string message in GetCodeList(code, prefix, splitCode, "X").Select(item => localizationKeyPrefix + item.Replace("(", string.Empty).Replace(")", string.Empty).Replace("-", string.Empty)).ToList().Select(key => culture.GetLocalizedStringForKey(key)))
                {
                    messages.Add(message);
                }
            }
            else
            {
                // For non-localized LANTAVO a simple output is generated.
                foreach (string key in GetCodeList(code, prefix, splitCode, "X4"))
                {
                    messages.Add(key);
                }
            }
        }
    }
}
