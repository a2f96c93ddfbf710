/*
 * Flattens a PlayerState object graph into a string-to-string dictionary of dotted property paths,
 * and rebuilds objects from such a dictionary by reflection. FromPlayerState walks writable
 * properties recursively, producing keys such as A.B, A.Item[k] or A[2]. ToPlayerState parses each
 * key back into a property chain, growing arrays and lists as needed, and sets the converted leaf
 * value. The class also converts to and from the network pair array, diffs two snapshots, and
 * applies a PlayerStateDataTransaction. Numbers are written with ToString and read with
 * Convert.ChangeType, both using the current culture.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Reflection;
using CTNetTypes;


namespace SonicDash
{
    public class PlayerStateDictionary : System.ICloneable
    {
        /// <summary>
        /// Keys are property paths with no leading dot; values are the text form of each leaf
        /// value.
        /// </summary>
        Dictionary<string, string> m_dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Restricts reflection to instance properties declared on the type itself, public or not.
        /// Inherited properties are therefore neither saved nor restored.
        /// </summary>
        const BindingFlags m_bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public PlayerStateDictionary()
        {
            m_dictionary = new Dictionary<string, string>();
        }

        public bool HasContents()
        {
            return (m_dictionary.Count > 0);
        }

        /// <summary>
        /// Returns the live inner dictionary rather than a copy, so changes made through it affect
        /// this object.
        /// </summary>
        public IDictionary getDictionary()
        {
            return m_dictionary;
        }

        /// <summary>
        /// A missing key yields String.Empty, not null or an exception.
        /// </summary>
        public string ExtractData(string keyname)
        {
            string data;

            if (m_dictionary.TryGetValue(keyname, out data))
            {
                return data;
            }

            return String.Empty;

        }

        public object Clone()
        {
            PlayerStateDictionary newDic = new PlayerStateDictionary();

            newDic.m_dictionary = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> pair in m_dictionary)
            {                
                newDic.m_dictionary.Add(pair.Key, pair.Value);
            }

            return newDic;
        }
        
        /// <summary>
        /// Copies entries in the dictionary's enumeration order. An empty dictionary gives a
        /// zero-length array, not null.
        /// </summary>
        public static PlayerStateDataPairArray ToPlayerStateDataDictionary(PlayerStateDictionary dictionary)
        {
            PlayerStateDataPair[] pairArray = new PlayerStateDataPair[dictionary.m_dictionary.Count];

            int cnt = 0;
            foreach (KeyValuePair<string, string> pair in dictionary.m_dictionary)
            {                
                pairArray[cnt] = new PlayerStateDataPair();

                pairArray[cnt].K = pair.Key;
                pairArray[cnt].V = pair.Value;

                cnt++;
            }

            PlayerStateDataPairArray pairs = new PlayerStateDataPairArray() { PlayerStateData = pairArray };

            return pairs;
        }

        /// <summary>
        /// A null pair array yields an empty dictionary. A repeated key in the array makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public static PlayerStateDictionary FromPlayerStateDataDictionary(PlayerStateDataPairArray pairs)
        {
            PlayerStateDictionary dictionary = new PlayerStateDictionary();

            if (pairs.PlayerStateData != null)
            {
                for (int cnt = 0; cnt < pairs.PlayerStateData.Length; cnt++)
                {
                    dictionary.m_dictionary.Add(pairs.PlayerStateData[cnt].K, pairs.PlayerStateData[cnt].V);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Writes into an existing PlayerState, so a property with no matching key keeps its
        /// current value.
        /// </summary>
        public static void ToPlayerState(PlayerStateDictionary dictionary, PlayerState playerStateToFill)
        {
            if ( playerStateToFill == null )
            {
                return;
            }

            if (dictionary.m_dictionary == null)
            {
                return;
            }

            foreach (KeyValuePair<string, string> pair in dictionary.m_dictionary)
            {
                DecodePropertyAndSet(playerStateToFill, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Converts the value to the property's type and assigns it. Numbers and bool go through
        /// Convert.ChangeType, enums through int, DateTime through its binary long form, and arrays
        /// through the element setter. Read-only properties are skipped, and any other type is
        /// assigned only when the value already has exactly that type.
        /// </summary>
        static void SetValue(PropertyInfo property, object propertyObject, object value, object[] indexArray)
        {
            if (property.CanWrite == false)
            {
                return;
            }

            Type propertyType = property.PropertyType;

            if (propertyType == typeof(int) || 
                propertyType == typeof(float) || 
                propertyType == typeof(uint) ||
                propertyType == typeof(long) ||
                propertyType == typeof(sbyte) ||
                propertyType == typeof(byte) ||
                propertyType == typeof(short) ||
                propertyType == typeof(ushort) ||
                propertyType == typeof(ulong) ||
                propertyType == typeof(double) ||
                propertyType == typeof(decimal) ||
                propertyType == typeof(bool))
            {                
                // For example, "3" on an int property becomes 3, while "abc" throws
                // FormatException.
                property.SetValue(propertyObject, Convert.ChangeType(value , property.PropertyType), indexArray);
            }
            else if (propertyType.IsEnum)
            {
                // Enum.ToObject accepts any int, so "2" becomes the enum value 2 even if no named
                // member has it.
                int intValue = (int)(Convert.ChangeType(value , typeof(int)));
                property.SetValue(propertyObject, Enum.ToObject(propertyType, intValue), indexArray);
            }
            else if (propertyType == typeof(DateTime))
            {
                DateTime convertedValue = DateTime.FromBinary((long)Convert.ChangeType(value, typeof(long)));
                property.SetValue(propertyObject, convertedValue, indexArray);
            }
            else if (propertyType.IsArray)
            {
                // indexArray must hold the element index here; DecodePropertyAndSet builds it only
                // when the path segment had a [n] part.
                Array array = (Array)property.GetValue(propertyObject, null);
                SetValue(array, value, (int)Convert.ChangeType(indexArray[0] , typeof(int)));
            }
            else if (propertyType == typeof(string))
            {
                property.SetValue(propertyObject, value, indexArray);
            }
            else if ( propertyType == value.GetType() )
            {
                property.SetValue(propertyObject, value, indexArray);
            }
        }

        /// <summary>
        /// Element counterpart of the property setter. It has no enum branch, so enum elements
        /// given as text are skipped, while strings pass the exact-type check.
        /// </summary>
        static void SetValue(Array array, object value, int index)
        {   
            Type arrayElementType = array.GetType().GetElementType();

            if (arrayElementType == typeof(int) || 
                arrayElementType == typeof(float) || 
                arrayElementType == typeof(uint) ||
                arrayElementType == typeof(long) ||
                arrayElementType == typeof(sbyte) ||
                arrayElementType == typeof(byte) ||
                arrayElementType == typeof(short) ||
                arrayElementType == typeof(ushort) ||
                arrayElementType == typeof(ulong) ||
                arrayElementType == typeof(double) ||
                arrayElementType == typeof(decimal) ||
                arrayElementType == typeof(bool))
            {                
                array.SetValue(Convert.ChangeType(value , arrayElementType), index);
            }
            else if (arrayElementType == typeof(DateTime))
            {
                DateTime convertedValue = DateTime.FromBinary((long)Convert.ChangeType(value, typeof(long)));
                array.SetValue(convertedValue, index);
            }
            else if ( arrayElementType == value.GetType() )
            {
                array.SetValue(value, index);
            }
        }

        /// <summary>
        /// Resolves one path segment per call. It splits off the text before the first dot and
        /// strips an optional [index]. It then looks up that property on startObject, and either
        /// recurses into the property's value with the rest of the path or sets the leaf. For
        /// example, "A.Item[k].B" with "5" reads A, then reads A's Item at key "k", then sets B to
        /// 5.
        /// </summary>
        static void DecodePropertyAndSet(object startObject, string key, string valueToSet)
        {
            string name = key;
            string remainder = null;

            int index = key.IndexOf('.');

            if (index != -1)
            {
                // For "A[2].B", name becomes "A[2]" and remainder becomes "B"; a key with no dot
                // is a leaf.
                name = key.Remove(index);
                remainder = key.Substring(index + 1);
            }

            string valuePos = null;
            int arrayPos = name.IndexOf('[');

            if (arrayPos != -1)
            {
                // Takes the text between the first '[' and the first ']'; for "Scores[2]" valuePos
                // is "2" and name is "Scores".
                valuePos = name.Substring(arrayPos + 1, name.IndexOf(']') - (arrayPos + 1));
                name = name.Remove(arrayPos);
            }

            // Keys naming no declared property of this type give null here and are ignored.
            PropertyInfo property = startObject.GetType().GetProperty(name, m_bindingFlags);

            if (property != null)
            {
                object[] indexArray = null;

                // An array property parses the index as int. An indexer such as a dictionary's or
                // list's Item converts it to the indexer's parameter type. On any other property
                // the bracket part is ignored.
                if (valuePos != null)
                {
                    if (property.PropertyType.IsArray)
                    {
                        object indexObject = Convert.ChangeType((object)valuePos, typeof(int));
                        indexArray = new object[] { indexObject };
                    }
                    else
                    {
                        if (property.GetIndexParameters().Length > 0)
                        {
                            object indexObject = Convert.ChangeType((object)valuePos, property.GetIndexParameters()[0].ParameterType);
                            indexArray = new object[] { indexObject };
                        }
                    }
                }

                object obj = GetValue(property, startObject, indexArray);

                if (remainder != null)
                {
                    DecodePropertyAndSet(obj, remainder, valueToSet);

                    // Writes the modified child back into its parent, which matters when the child
                    // is a struct returned by value.
                    if (obj.GetType().IsByRef == false)
                    {
                        SetValue(property, startObject, obj, indexArray);
                    }
                }
                else
                {
                    SetValue(property, startObject, valueToSet, indexArray);
                }
            }
        }

        /// <summary>
        /// Builds a default element for a new list or dictionary slot. string has no parameterless
        /// constructor, so an empty string is made instead.
        /// </summary>
        static object CreateInstance(Type type)
        {
            if (type == typeof(string))
            {
                return new string(string.Empty.ToCharArray());
            }
            else
            {
                return Activator.CreateInstance(type);
            }
        }

        static object GetValue(PropertyInfo property, object obj, object[] indexArray)
        {
            Type objType = obj.GetType();
            Type type = property.PropertyType;


            // When the parent is itself a Dictionary or List, the indexed slot is created first.
            // For example, index 3 on a two-item list appends items 2 and 3.
            if (objType.IsGenericType)
            {
                if (objType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    IDictionary dictionary = obj as IDictionary;

                    if (indexArray.Length > 0 && !dictionary.Contains(indexArray[0]))
                    {
                        // The new value comes from the indexer's return type, such as 0 for
                        // Dictionary<string,int>.
                        dictionary.Add(indexArray[0], CreateInstance(property.PropertyType));
                    }
                }
                else if (objType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList list = obj as IList;

                    if (indexArray.Length > 0)
                    {
                        int iValue = (int)Convert.ChangeType(indexArray[0], typeof(int));

                        while (list.Count <= iValue)
                        {
                            list.Add(CreateInstance(type));
                        }
                    }
                }
            }

            // Arrays grow to index+1 by copying into a longer array that is assigned back. For
            // example, writing [4] into a length-2 array gives length 5, with the first two
            // elements kept and the rest default.
            if (type.IsArray)
            {
                int iValue = (int)Convert.ChangeType(indexArray[0], typeof(int));
                int length = iValue + 1;
                Array array = (Array)property.GetValue(obj, null);

                if (array == null)
                {
                    object newArray = Activator.CreateInstance(type, new object[] { length });
                    property.SetValue(obj, newArray, null);
                }
                else if (array.Length < length)
                {
                    object newArray = Activator.CreateInstance(type, new object[] { length });
                    Array.Copy(array, (Array)newArray, array.Length);
                    property.SetValue(obj, newArray, null);
                }

                array = (Array)property.GetValue(obj, null);

                return array.GetValue(iValue);
            }
            else
            {
                return property.GetValue(obj, indexArray);
            }
        }
        

        /// <summary>
        /// Starts the walk with an empty base path, so every key at first begins with a dot, which
        /// AddBasicTypeToDictionary strips.
        /// </summary>
        public static PlayerStateDictionary FromPlayerState(PlayerState playerState)
        {
            if (playerState == null)
            {
                return null;
            }

            PlayerStateDictionary dictionary = new PlayerStateDictionary();

            dictionary.AddObjectToDictionary(String.Empty, playerState);

            return dictionary;
        }

        /// <summary>
        /// Dispatches on the runtime type. Dictionaries, lists and arrays expand into indexed child
        /// paths, and strings are stored directly. Classes and types marked PlayerStateStruct
        /// recurse into their writable declared properties, and anything else is treated as a leaf.
        /// A null value adds no key, so ToPlayerState leaves that property untouched.
        /// </summary>
        void AddObjectToDictionary(string basePath, object objectToAdd)
        {
            if (objectToAdd == null)
            {
                return;
            }

            Type type = objectToAdd.GetType();

            object[] structAttribArray = type.GetCustomAttributes(typeof(PlayerStateStruct), true);

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    IDictionary scores = (IDictionary)objectToAdd;
                    AddDictionaryToDictionary(basePath, scores);
                }
                else if (type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList scores = (IList)objectToAdd;
                    AddListToDictionary(basePath, scores);
                }
                else
                {
                    // Unsupported GenericType
                }
            }
            else if (type.IsArray)
            {
                Array scores = objectToAdd as Array;
                AddArrayToDictionary(basePath, scores);
            }
            else if (type == typeof(String))
            {
                AddBasicTypeToDictionary(basePath, objectToAdd);
            }
            else if (type.IsClass || structAttribArray.Length > 0)
            {
                PropertyInfo[] properties = type.GetProperties(m_bindingFlags);
                for (int i = 0; i < properties.Length; i++)
                {
                    // Only writable properties are saved, matching SetValue, which skips read-only
                    // ones on restore.
                    if (properties[i].CanWrite == true)
                    {
                        string propertyName = string.Format("{0}.{1}", basePath, properties[i].Name);

                        object newObjectToAdd = properties[i].GetValue(objectToAdd, null);

                        AddObjectToDictionary(propertyName, newObjectToAdd);
                    }
                }
            }
            else
            {
                AddBasicTypeToDictionary(basePath, objectToAdd);
            }
        }

        /// <summary>
        /// Stores one leaf under its path after dropping a single leading dot. Only string, int,
        /// long, float, double, DateTime, enums and bool add an entry; uint or decimal, for
        /// example, add nothing even though SetValue can read them.
        /// </summary>
        void AddBasicTypeToDictionary(string path, object objectToAdd)
        {
            if (path[0] == '.')
            {
                path = path.Substring(1);
            }

            Type type = objectToAdd.GetType();

            if (type == typeof(string))
            {
                String text = (String)objectToAdd;
                m_dictionary.Add(path, text);
            }
            else if (type == typeof(int))
            {
                int value = (int)objectToAdd;
                m_dictionary.Add(path, value.ToString());
            }
            else if (type == typeof(long))
            {
                long value = (long)objectToAdd;
                m_dictionary.Add(path, value.ToString());
            }
            else if (type == typeof(float))
            {
                float value = (float)objectToAdd;
                m_dictionary.Add(path, value.ToString());
            }
            else if (type == typeof(double))
            {
                double value = (double)objectToAdd;
                m_dictionary.Add(path, value.ToString());
            }
            else if (type == typeof(DateTime))
            {
                DateTime value = (DateTime)objectToAdd;
                // ToBinary keeps the DateTime Kind, and SetValue reverses it with FromBinary.
                m_dictionary.Add(path, value.ToBinary().ToString());
            }
            else if (type.IsEnum)
            {
                // Unboxing to int works only for enums whose underlying type is int; others throw
                // InvalidCastException.
                int intVal = (int)objectToAdd;
                m_dictionary.Add(path, intVal.ToString());
            }
            else if (type == typeof(Boolean))
            {
                Boolean value = (Boolean)objectToAdd;
                m_dictionary.Add(path, value.ToString());
            }
            else
            {
                // Unknown/Unsupported type
            }
        }

        /// <summary>
        /// Each entry becomes "path.Item[key]" using the key's ToString. On restore,
        /// DecodePropertyAndSet converts that text to the indexer's key type.
        /// </summary>
        void AddDictionaryToDictionary(string path, IDictionary dictionary)
        {
            ICollection keys = dictionary.Keys;
            PropertyInfo itemProperty = dictionary.GetType().GetProperty("Item");

            foreach (object obj in keys)
            {
                string childPath = string.Format("{0}.Item[{1}]",
                       path,
                       obj.ToString());

                object childObjectToAdd = itemProperty.GetValue(dictionary, new object[] { obj });

                AddObjectToDictionary(childPath, childObjectToAdd);
            }
        }

        /// <summary>
        /// Lists use the same Item[i] form with i from 0 to Count-1; on restore GetValue pads the
        /// list up to each index.
        /// </summary>
        void AddListToDictionary(string path, IList list)
        {
            PropertyInfo itemProperty = list.GetType().GetProperty("Item");

            for (int i = 0; i < list.Count; i++)
            {
                int key = i;

                string childPath = string.Format("{0}.Item[{1}]",
                       path,
                       key.ToString());

                object childObjectToAdd = itemProperty.GetValue(list, new object[] { key });

                AddObjectToDictionary(childPath, childObjectToAdd);
            }
        }

        /// <summary>
        /// Arrays use "path[i]" with no Item segment, so decoding indexes the array property
        /// itself.
        /// </summary>
        void AddArrayToDictionary(string path, Array array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                string childPath = string.Format("{0}[{1}]",
                        path,
                        i.ToString());

                AddObjectToDictionary(childPath, array.GetValue(i));
            }
        }


        /// <summary>
        /// Applies removals, then additions, then updates, ignoring a missing key to remove or
        /// update and an existing key to add. A key that is both removed and added ends up with the
        /// added value. All three lists and their arrays must be non-null.
        /// </summary>
        public void ApplyTransaction(PlayerStateDataTransaction transaction)
        {
            PlayerStateDataPairArray removalList = transaction.Removals;
            for ( int cnt = 0 ; cnt < removalList.PlayerStateData.Length ; cnt++ )
            {
                if (m_dictionary.ContainsKey(removalList.PlayerStateData[cnt].K))
                {
                    m_dictionary.Remove(removalList.PlayerStateData[cnt].K);
                }
                else
                {

                }
            }

            PlayerStateDataPairArray additionList = transaction.Additions;
            for ( int cnt = 0 ; cnt < additionList.PlayerStateData.Length ; cnt++ )
            {
                if (!m_dictionary.ContainsKey(additionList.PlayerStateData[cnt].K))
                {
                    m_dictionary.Add(additionList.PlayerStateData[cnt].K, additionList.PlayerStateData[cnt].V);
                }
                else
                {

                }
            }

            PlayerStateDataPairArray updateList = transaction.Updates;
            for ( int cnt = 0 ; cnt < updateList.PlayerStateData.Length ; cnt++ )
            {
                if (m_dictionary.ContainsKey(updateList.PlayerStateData[cnt].K))
                {
                    m_dictionary[updateList.PlayerStateData[cnt].K] = updateList.PlayerStateData[cnt].V;
                }
                else
                {

                }
            }
        }
        
        /// <summary>
        /// Keys present in to but not in from, valued from to; for example, from {a,b} and to {b,c}
        /// gives {c}.
        /// </summary>
        public static PlayerStateDictionary GetDifference_Additions(PlayerStateDictionary from, PlayerStateDictionary to)
        {
            PlayerStateDictionary additions = new PlayerStateDictionary();

            foreach (KeyValuePair<string, string> pair in to.m_dictionary)
            {
                if (!from.m_dictionary.ContainsKey(pair.Key))
                {
                    additions.m_dictionary.Add(pair.Key, pair.Value);
                }
            }

            return additions;
        }

        /// <summary>
        /// Swaps the arguments to get keys in from that are missing from to; the example above
        /// gives {a}.
        /// </summary>
        public static PlayerStateDictionary GetDifference_Removals(PlayerStateDictionary from, PlayerStateDictionary to)
        {
            return PlayerStateDictionary.GetDifference_Additions(to, from);
        }

        /// <summary>
        /// Keys in both snapshots whose text differs, valued from to, so "1.0" and "1" count as
        /// different. Fed to ApplyTransaction on from alongside the two lists above, these turn
        /// from into to.
        /// </summary>
        public static PlayerStateDictionary GetDifference_Edits(PlayerStateDictionary from, PlayerStateDictionary to)
        {
            PlayerStateDictionary edits = new PlayerStateDictionary();

            foreach (KeyValuePair<string, string> pair in from.m_dictionary)
            {
                if (to.m_dictionary.ContainsKey(pair.Key))
                {
                    if (!pair.Value.Equals(to.m_dictionary[pair.Key]))
                    {
                        edits.m_dictionary.Add(pair.Key, to.m_dictionary[pair.Key]);
                    }
                }
            }

            return edits;
        }
    }
}
