namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Security.Principal;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;

    /// <summary>
    /// Helpers without dependencies on the platform: formatting, events, server types, ...
    /// Many of them are extension methods.
    /// </summary>
    public static class LantavoNewToolsPortable
    {
        #region Fields (static)

        /// <summary>
        /// The smallest and greatest date time that the database (SQL datetime) accepts.
        /// </summary>
        private static readonly DateTime _minimumEfDateTime = new DateTime(1753, 1, 1);
        private static readonly DateTime _maximumEfDateTime = new DateTime(9999, 12, 31);

        #endregion

        #region Formatting

        /// <summary>
        /// Formats an exception message with the invariant culture.
        /// </summary>
        public static string ExceptionFormat(this string format, params object[] args)
        {
            return InvariantFormat(format, args);
        }

        /// <summary>
        /// Formats the text with the arguments in the invariant culture.
        /// </summary>
        public static string ToFormat(this string format, params object[] args)
        {
            return InvariantFormat(format, args);
        }

        /// <summary>
        /// Formats the text with the arguments in the culture.
        /// </summary>
        public static string ToFormat(this string format, IFormatProvider provider, params object[] args)
        {
            return string.Format(provider, format, args);
        }

        /// <summary>
        /// Formats with the invariant culture.
        /// </summary>
        public static string InvariantFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Formats with the invariant culture; without arguments the format is returned as it is,
        /// and a format that does not fit its arguments is returned with them appended.
        /// </summary>
        public static string InvariantGuardedFormat(this string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            return LantavoTracer.Format(format, args);
        }

        /// <summary>
        /// Returns "message (type)" of an exception.
        /// </summary>
        public static string MessageAndType(this Exception exception)
        {
            if (exception == null)
            {
                return "<null>";
            }

            return InvariantFormat("{0} ({1})", exception.Message, exception.GetType().FullName);
        }

        /// <summary>
        /// Returns "type: message" of an exception.
        /// </summary>
        public static string StringExceptionType(Exception exception)
        {
            return exception == null ? "<null>" : InvariantFormat("{0}: {1}", exception.GetType().FullName, exception.Message);
        }

        /// <summary>
        /// Puts a text on one line: line breaks are replaced by " | ".
        /// </summary>
        public static string FlatLine(this string text)
        {
            if (text == null)
            {
                return null;
            }

            return string.Join(" | ", SplitLines(text).Where(line => line.Length != 0));
        }

        /// <summary>
        /// Splits a text into its lines (CR LF, LF or CR).
        /// </summary>
        public static string[] SplitLines(this string text)
        {
            return (text ?? string.Empty).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Calls the action on every item of the collection that is not null; a null collection is skipped.
        /// </summary>
        public static void CallOnItems<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items.Where(x => x != null).ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// Reads the public property with the name from the object; false if the object has no such property.
        /// </summary>
        public static bool ReflectionTryGetValueObject(this object obj, string propertyName, out object value)
        {
            var property = obj?.GetType().GetProperty(propertyName);
            value = property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(obj) : null;
            return value != null || (property != null && property.GetIndexParameters().Length == 0);
        }

        /// <summary>
        /// Returns the full type name of the object, or "null".
        /// </summary>
        public static string GetTypeRepresentation(this object value)
        {
            return value == null ? "null" : value.GetType().FullName;
        }

        /// <summary>
        /// Formats a date time with the invariant culture, e.g. "2020-01-31 23:59:05.123";
        /// fractionDigits is the number of digits of the second's fraction (0-7).
        /// </summary>
        public static string ToStringInvariant(this DateTime dateTime, int fractionDigits, bool withTimeZone)
        {
            var format = "yyyy-MM-dd HH:mm:ss" + (fractionDigits > 0 ? "." + new string('f', Math.Min(fractionDigits, 7)) : string.Empty) + (withTimeZone ? " zzz" : string.Empty);
            return dateTime.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the selected part of a text by another text; the selection then stands behind the inserted text.
        /// </summary>
        public static string ReplaceString(string text, string insertingString, ref int selectionStart, ref int selectionLength)
        {
            text = text ?? string.Empty;
            insertingString = insertingString ?? string.Empty;
            var start = Math.Max(0, Math.Min(selectionStart, text.Length));
            var length = Math.Max(0, Math.Min(selectionLength, text.Length - start));
            var result = text.Substring(0, start) + insertingString + text.Substring(start + length);
            selectionStart = start + insertingString.Length;
            selectionLength = 0;
            return result;
        }

        #endregion

        #region Members

        /// <summary>
        /// Returns the name of the member in the expression, e.g. "name" for () => name.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
        {
            if (memberExpression == null)
            {
                throw new ArgumentNullException(nameof(memberExpression));
            }

            return ((MemberExpression)memberExpression.Body).Member.Name;
        }

        /// <summary>
        /// Returns "Name=value" of a member of the object, e.g. "FileIndex=3".
        /// </summary>
        public static string GetMemberNameAndValue<T, TValue>(this T value, Expression<Func<T, TValue>> memberExpression)
        {
            if (memberExpression == null)
            {
                throw new ArgumentNullException(nameof(memberExpression));
            }

            var body = memberExpression.Body is UnaryExpression unary ? unary.Operand : memberExpression.Body;
            var name = ((MemberExpression)body).Member.Name;
            return InvariantFormat("{0}={1}", name, value == null ? "null" : (object)memberExpression.Compile()(value));
        }

        #endregion

        #region Collections

        /// <summary>
        /// Makes the collection hold the source's entries: entries matched by the comparer stay and take over the
        /// source's content through copy, the others are removed or added (each reported to removed or added).
        /// Returns whether anything changed.
        /// </summary>
        public static bool UpdateFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Action<T, T> copy,
                                         Action<T> added = null, Action<T> removed = null)
        {
            var sourceList = source?.ToList() ?? new List<T>();
            var changed = false;
            foreach (var entry in target.Where(x => !sourceList.Contains(x, comparer)).ToList())
            {
                changed |= target.Remove(entry);
                removed?.Invoke(entry);
            }
            foreach (var other in sourceList)
            {
                var entry = target.FirstOrDefault(x => comparer.Equals(x, other));
                if (entry == null)
                {
                    target.Add(other);
                    added?.Invoke(other);
                    changed = true;
                }
                else if (!ReferenceEquals(entry, other))
                {
                    copy?.Invoke(entry, other);
                }
            }
            return changed;
        }

        /// <summary>
        /// <see cref="UpdateFrom{T}(ObservableCollection{T}, IEnumerable{T}, IEqualityComparer{T}, Action{T, T}, Action{T}, Action{T})"/>
        /// where copy tells whether it changed the entry; a change by copy counts as a change.
        /// </summary>
        public static bool UpdateFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Func<T, T, bool> copy)
        {
            var copied = false;
            var changed = UpdateFrom(target, source, comparer, copy == null ? (Action<T, T>)null : (entry, other) => copied |= copy(entry, other));
            return changed || copied;
        }

        /// <summary>
        /// The keys of the entries whose value meets the predicate (a copy).
        /// </summary>
        public static TKey[] GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            return dictionary.Where(x => predicate(x.Value)).Select(x => x.Key).ToArray();
        }

        /// <summary>
        /// Finds the key of the first entry holding the value; false (and the default key) if none does.
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value, out TKey key)
        {
            foreach (var entry in dictionary)
            {
                if (EqualityComparer<TValue>.Default.Equals(entry.Value, value))
                {
                    key = entry.Key;
                    return true;
                }
            }

            key = default(TKey);
            return false;
        }

        /// <summary>
        /// Makes the list hold exactly the source's entries in the source's order. Returns whether anything changed.
        /// </summary>
        public static bool UpdateFromList<T>(this List<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            var sourceList = source?.ToList() ?? new List<T>();
            if (target.SequenceEqual(sourceList, comparer))
            {
                return false;
            }

            target.Clear();
            target.AddRange(sourceList);
            return true;
        }

        /// <summary>
        /// Makes the list hold exactly the source's entries in the source's order; an entry matched by the comparer
        /// stays and gets the new content through copy (which tells whether it changed). Returns whether anything
        /// changed.
        /// </summary>
        public static bool UpdateFromList<T>(this List<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer, Func<T, T, bool> copy)
        {
            var sourceList = source?.ToList() ?? new List<T>();
            var changed = !target.SequenceEqual(sourceList, comparer);
            var result = new List<T>();
            foreach (var entry in sourceList)
            {
                var existing = target.FirstOrDefault(x => comparer.Equals(x, entry));
                if (existing != null)
                {
                    changed |= copy(existing, entry);
                    result.Add(existing);
                }
                else
                {
                    result.Add(entry);
                }
            }

            target.Clear();
            target.AddRange(result);
            return changed;
        }

        /// <summary>
        /// The keys of the dictionary (a copy).
        /// </summary>
        public static TKey[] GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return dictionary.Keys.ToArray();
        }

        /// <summary>
        /// Splits a person's name into first and last name: "Last, First" or "First Middle Last"; a single word is the
        /// last name.
        /// </summary>
        public static Tuple<string, string> NameToFirstAndLastName(this string name)
        {
            var trimmed = (name ?? string.Empty).Trim();
            var comma = trimmed.IndexOf(',');
            if (comma >= 0)
            {
                return Tuple.Create(trimmed.Substring(comma + 1).Trim(), trimmed.Substring(0, comma).Trim());
            }

            var space = trimmed.LastIndexOf(' ');
            return space < 0 ? Tuple.Create(string.Empty, trimmed) : Tuple.Create(trimmed.Substring(0, space).Trim(), trimmed.Substring(space + 1));
        }

        /// <summary>
        /// The relative id (the last part) of a security identifier below the given base (domain) identifier; -1 when
        /// it is not below the base or does not fit an int.
        /// </summary>
        public static int GetRelativeIdFromSid(this SecurityIdentifier sid, string baseSid)
        {
            if (sid == null || string.IsNullOrEmpty(baseSid) || !sid.Value.StartsWith(baseSid + "-", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }

            int relativeId;
            return int.TryParse(sid.Value.Substring(baseSid.Length + 1), NumberStyles.None, CultureInfo.InvariantCulture, out relativeId) ? relativeId : -1;
        }

        /// <summary>
        /// Makes the dictionary hold exactly the source's entries: adds and changes the source's, removes the others.
        /// Returns whether anything changed.
        /// </summary>
        public static bool MergeDictionaries<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            var changed = false;
            foreach (var key in target.Keys.Where(x => source == null || !source.ContainsKey(x)).ToList())
            {
                changed |= target.Remove(key);
            }
            foreach (var entry in source ?? new Dictionary<TKey, TValue>())
            {
                TValue value;
                if (!target.TryGetValue(entry.Key, out value) || !EqualityComparer<TValue>.Default.Equals(value, entry.Value))
                {
                    target[entry.Key] = entry.Value;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Makes the collection hold exactly the source's entries, keeping those matched by the comparer. Returns
        /// whether anything changed.
        /// </summary>
        public static bool UpdateCollectionFrom<T>(this ObservableCollection<T> target, IEnumerable<T> source, IEqualityComparer<T> comparer)
        {
            return UpdateFrom(target, source, comparer, null);
        }

        /// <summary>
        /// Sorts the collection in place with moves, so observers keep their items.
        /// </summary>
        public static void ReorderCollection<T>(this ObservableCollection<T> target, IComparer<T> comparer)
        {
            var sorted = target.OrderBy(x => x, comparer).ToList();
            for (var index = 0; index < sorted.Count; index++)
            {
                var oldIndex = target.IndexOf(sorted[index]);
                if (oldIndex != index)
                {
                    target.Move(oldIndex, index);
                }
            }
        }

        /// <summary>
        /// Compares two byte arrays by content; two nulls are equal.
        /// </summary>
        public static bool ArraysEqual(this byte[] array, byte[] other)
        {
            if (array == null || other == null)
            {
                return array == other;
            }
            return array.SequenceEqual(other);
        }

        /// <summary>
        /// Gives a copy of the array.
        /// </summary>
        public static byte[] ArrayCopy(this byte[] array)
        {
            return (byte[])array.Clone();
        }

        /// <summary>
        /// Gives the bytes as hex text, e.g. "0A:FF" with separator ":".
        /// </summary>
        public static string ByteArrayToHexString(this byte[] bytes, string separator = "")
        {
            return bytes == null ? string.Empty : string.Join(separator, bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        #endregion

        #region Collections

        /// <summary>
        /// Replaces the items of the collection by the given ones; with skipIfEqual an equal sequence leaves the
        /// collection untouched (no change is reported).
        /// </summary>
        public static void ReplaceCollection<T>(this ICollection<T> collection, IEnumerable<T> items, bool skipIfEqual)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            var newItems = items?.ToList() ?? new List<T>();
            if (skipIfEqual && collection.SequenceEqual(newItems))
                return;
            collection.Clear();
            foreach (var item in newItems)
                collection.Add(item);
        }

        #endregion

        #region Events

        public static void Raise(this EventHandler handler, object sender, EventArgs e = null)
        {
            handler?.Invoke(sender, e ?? EventArgs.Empty);
        }

        public static void Raise(this EventHandler<EventArgs> handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }

        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        public static void Raise(this PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        public static void Raise(this NotifyCollectionChangedEventHandler handler, object sender, NotifyCollectionChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        #endregion

        #region Server types

        /// <summary>
        /// True for every server type that runs inside a client (not the online server).
        /// </summary>
        public static bool IsOffline(this LantavoServerType serverType)
        {
            return serverType != LantavoServerType.Online && serverType != LantavoServerType.Unknown;
        }

        /// <summary>
        /// True for the offline server types that print.
        /// </summary>
        public static bool IsOfflineWithPrint(this LantavoServerType serverType)
        {
            return serverType == LantavoServerType.OfflineWithPrint || serverType == LantavoServerType.StandFolder || serverType == LantavoServerType.StandIs;
        }

        /// <summary>
        /// True for the offline server types that do not print.
        /// </summary>
        public static bool IsOfflineWithoutPrint(this LantavoServerType serverType)
        {
            return IsOffline(serverType) && !IsOfflineWithPrint(serverType);
        }

        /// <summary>
        /// True for the standalone server types (one instance per machine).
        /// </summary>
        public static bool IsStandalone(this LantavoServerType serverType)
        {
            return serverType == LantavoServerType.StandFolder || serverType == LantavoServerType.StandIs;
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Converts an enum value to the enum member of the same name of another enum.
        /// </summary>
        public static TTo Convert<TFrom, TTo>(TFrom value) where TFrom : struct where TTo : struct
        {
            return (TTo)Enum.Parse(typeof(TTo), value.ToString());
        }

        /// <summary>
        /// Converts a binary SID to its text form (e.g. "S-1-5-21-...").
        /// </summary>
        public static string ConvertSid(byte[] sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException(nameof(sid));
            }

            return new SecurityIdentifier(sid, 0).Value;
        }

        /// <summary>
        /// Builds a GUID out of two longs (the first in the first eight bytes).
        /// </summary>
        public static Guid LongsToGuid(Tuple<long, long> longs)
        {
            if (longs == null)
            {
                throw new ArgumentNullException(nameof(longs));
            }

            var bytes = BitConverter.GetBytes(longs.Item1).Concat(BitConverter.GetBytes(longs.Item2)).ToArray();
            return new Guid(bytes);
        }

        /// <summary>
        /// Splits a GUID into the two longs it was built of (see <see cref="LongsToGuid"/>).
        /// </summary>
        public static Tuple<long, long> GuidToLongs(this Guid guid)
        {
            var bytes = guid.ToByteArray();
            return new Tuple<long, long>(BitConverter.ToInt64(bytes, 0), BitConverter.ToInt64(bytes, 8));
        }

        /// <summary>
        /// Keeps a date time in the range that the database accepts (1753-01-01 to 9999-12-31).
        /// </summary>
        public static DateTime GetEfDateTime(DateTime dateTime, string filePath)
        {
            if (dateTime < _minimumEfDateTime || dateTime > _maximumEfDateTime)
            {
                var adjusted = dateTime < _minimumEfDateTime ? _minimumEfDateTime : _maximumEfDateTime;
                LantavoTracer.TraceWarning("Date time {0} of '{1}' is out of range, {2} is used.", dateTime, filePath, adjusted);
                return adjusted;
            }

            return dateTime;
        }

        #endregion

        #region Numbers

        /// <summary>
        /// True if the value differs from zero by less than epsilon.
        /// </summary>
        public static bool AlmostNull(double value, double epsilon)
        {
            return Math.Abs(value) < epsilon;
        }

        /// <summary>
        /// True if the two values differ by less than epsilon.
        /// </summary>
        public static bool AlmostEquals(this double value, double other, double epsilon)
        {
            return AlmostNull(value - other, epsilon);
        }

        /// <summary>
        /// Brings an angle in degrees into the range [0, 360).
        /// </summary>
        public static double NormalizeAngle(double angle)
        {
            var result = angle % 360.0;
            return result < 0 ? result + 360.0 : result;
        }

        #endregion

        #region Collections and objects

        /// <summary>
        /// The keys under which <paramref name="dictionary"/> holds <paramref name="value"/> (a copy, so the dictionary can be changed while they are used).
        /// </summary>
        public static TKey[] GetKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value)
        {
            return dictionary.Where(x => EqualityComparer<TValue>.Default.Equals(x.Value, value)).Select(x => x.Key).ToArray();
        }

        /// <summary>
        /// Returns the single element that fits the predicate; if several fit, onMore is called
        /// with the first and the first is returned. Null if none fits.
        /// </summary>
        public static T SingleOrFirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, Action<T> onMore)
        {
            var found = source.Where(predicate).Take(2).ToList();
            if (found.Count > 1 && onMore != null)
            {
                onMore(found[0]);
            }

            return found.FirstOrDefault();
        }

        /// <summary>
        /// Reverses the order of the items in place (the collection object stays the same).
        /// </summary>
        public static void ReverseCollection<T>(this Collection<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            var items = collection.Reverse().ToList();
            collection.Clear();
            items.ForEach(collection.Add);
        }

        /// <summary>
        /// Moves an item in the collection by offset places (relative) or to the index offset;
        /// clamp keeps the target inside the collection. Returns false if the item is not in it.
        /// </summary>
        public static bool Move<T>(ObservableCollection<T> collection, T item, int offset, bool relative, bool clamp)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            var index = collection.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            var newIndex = relative ? index + offset : offset;
            if (clamp)
            {
                newIndex = Math.Max(0, Math.Min(collection.Count - 1, newIndex));
            }

            collection.Move(index, newIndex);
            return true;
        }

        /// <summary>
        /// Moves the items (in the order given) to the index <paramref name="value"/>, or by <paramref name="value"/>
        /// places if <paramref name="relative"/>; items not in the collection are skipped.
        /// </summary>
        public static void Move<T>(this ObservableCollection<T> collection, IEnumerable<T> items, int value, bool relative = false)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            var target = value;
            foreach (var item in (relative && value > 0 ? items.Reverse() : items).ToList())
            {
                var oldIndex = collection.IndexOf(item);
                if (oldIndex < 0)
                {
                    continue;
                }

                var newIndex = Math.Max(0, Math.Min(collection.Count - 1, relative ? oldIndex + value : target++));
                if (newIndex != oldIndex)
                {
                    collection.Move(oldIndex, newIndex);
                }
            }
        }

        /// <summary>
        /// Disposes the object if it is disposable.
        /// </summary>
        public static void DisposeIfDisposable(this object value)
        {
            (value as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Executes the callback between a begin and an end trace; if catchExceptions is true,
        /// an exception is traced and the default value returned, else it is passed on.
        /// </summary>
        public static T ExecuteCallbackWithSurroundTracing<T>(string text, bool catchExceptions, Func<T> callback)
        {
            LantavoTracer.TraceInfo("{0}: begin.", text);
            try
            {
                var result = callback();
                LantavoTracer.TraceInfo("{0}: end.", text);
                return result;
            }
            catch (Exception ex) when (catchExceptions)
            {
                LantavoTracer.TraceException(ex, "{0}: failed.", text);
                return default(T);
            }
        }

        public static void ExecuteCallbackWithSurroundTracing(string text, bool catchExceptions, Action callback)
        {
            ExecuteCallbackWithSurroundTracing(text, catchExceptions, () =>
            {
                callback();
                return true;
            });
        }

        #endregion

        #region Reading streams

        /// <summary>
        /// Reads up to maxReadData bytes from the stream into the buffer; returns how many
        /// (0 marks the buffer's stream as ended).
        /// </summary>
        public static int ReadNextPart(ILantavoFileStreamWrapper stream, LantavoBuffer buffer, int maxReadData)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            var data = new byte[maxReadData];
            int bytesRead = stream.Read(data, 0, data.Length);
            buffer.Append(data, bytesRead);
            buffer.EndOfStream = bytesRead == 0;
            return bytesRead;
        }

        /// <summary>
        /// The next line of the buffer without its line break, reading parts of maxReadData bytes
        /// as needed; at the end of the stream the rest of the buffer (empty when none is left).
        /// </summary>
        public static string ReadEncodedLine(ILantavoFileStreamWrapper stream, LantavoBuffer buffer, int maxReadData)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            string line;
            while ((line = buffer.TakeLine()) == null)
            {
                if (buffer.EndOfStream || ReadNextPart(stream, buffer, maxReadData) == 0)
                {
                    return buffer.TakeAll();
                }
            }

            return line;
        }

        #endregion
    }
}
