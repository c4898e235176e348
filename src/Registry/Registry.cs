/*
 * Reads and writes the registry through native coredll.dll functions, with each key operation
 * naming a subkey path relative to a root chosen earlier with RootKey. Each such operation opens
 * that subkey from the stored root, makes one native query, enumeration, write or delete call,
 * then closes the handle it opened before returning or throwing. GetValue decodes raw bytes by
 * their stored type code, and the Set methods encode strings as null-terminated UTF-16 and
 * integers as four BitConverter bytes. Failures surface as ExternalException, Win32Exception or
 * ArgumentException, depending on the method.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;

namespace Registry
{
    /// <summary>
    /// Holds only a root handle, so RootKey must be called before any key operation: m_handle
    /// starts at zero and every OpenSubKey opens relative to it. As a MarshalByRefObject it is
    /// reached through a proxy from other application domains.
    /// </summary>
    public class Registry : MarshalByRefObject,IDisposable
    {
        /// <summary>
        /// Predefined root values for RootKey; this class never opens them, and Close is only ever
        /// called on handles returned by OpenSubKey or RegCreateKeyEx.
        /// </summary>
        public const uint rtClassesRoot = 0x80000000;
        public const uint rtCurrentUser = 0x80000001;
        public const uint rtLocalMachine = 0x80000002;
        public const uint rtUsers = 0x80000003;

        /// <summary>
        /// Returned by the enumeration functions once the index passes the last entry; the
        /// name-listing loops stop only on this code.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// Root set by RootKey; opened subkeys are never stored here, so the root itself is never
        /// closed.
        /// </summary>
        private uint m_handle;

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(uint hKey, string lpSubKey, int ulOptions, int samDesired, ref uint  phkResult);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx( uint hKey,  string lpSubKey,  int lpReserved,  string lpClass,  RegOptions dwOptions,  int samDesired, IntPtr lpSecurityAttributes,  ref uint phkResult,  ref KeyDisposition lpdwDisposition);
        /// <summary>
        /// iKeyNameLen is the buffer size in characters on input and the copied name's length on
        /// output, which is why callers reset it before every call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumKeyEx(uint hKey, int iIndex, char[] sKeyName, ref int iKeyNameLen, int iReservedZero, byte[] sClassName, int iClassNameLenZero, int iFiletimeZero);
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumValue(uint hKey, int iIndex, char[] sValueName, ref int iValueNameLen, int iReservedZero, int iTypeZero, byte[] byData, int iDataLenZero);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryInfoKey(uint hKey, char[] lpClass, ref int lpcbClass, int reservedZero, out int cSubkey, out int iMaxSubkeyLen, out int lpcbMaxSubkeyClassLen, out int cValueNames, out int iMaxValueNameLen, out int iMaxValueLen, int securityDescriptorZero, int lastWriteTimeZero);
        /// <summary>
        /// With a null buffer it only reports the type and the data size in bytes, which GetValue
        /// uses to size its array before a second call.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(uint hKey, string lpValueName, int lpReserved, ref RegistryValueKind lpType, byte[] lpData, ref int lpcbData);
        [DllImport("coredll.dll", EntryPoint = "RegSetValueExW", SetLastError = true)]
        private static extern int RegSetValueEx(uint hKey, string lpValueName, int lpReserved, RegistryValueKind lpType, byte[] lpData, int lpcbData);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegCloseKey(uint hKey);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteKey(uint hKey, string keyName);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegDeleteValue(uint hKey, string valueName);
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int RegFlushKey(uint hKey);
        [Flags]
        private enum RegOptions
        {
            NonVolatile = 0x00000000,
            Volatile = 0x00000001
        }
        /// <summary>
        /// RegCreateKeyEx fills this in, but CreateSubKey never reads it, so creating a key that
        /// already exists succeeds the same way.
        /// </summary>
        private enum KeyDisposition
        {
            CreatedNewKey = 0x01,
            OpenedExistingKey = 0x02
        }
        /// <summary>
        /// The numbers are native registry type codes. GetValue returns null for a code not listed
        /// here, and GetValueKind returns such a code as its digits, because the enum has no member
        /// name for it.
        /// </summary>
        private enum RegistryValueKind
        {
            Unknown = 0,
            REG_SZ = 1,
            REG_EXPAND_SZ = 2,
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_MULTI_SZ = 7
        }
    
        public double  DLLVersion { get { return 2.01; } }
        /// <summary>
        /// Stored unchecked; any handle value given here becomes the parent for every later
        /// OpenSubKey.
        /// </summary>
        public void RootKey(uint Root)
        {
            m_handle = Root;
        }
        public Registry()
        {   }
        
        /// <summary>
        /// Throws when the native close fails; setting the parameter to zero only changes this
        /// local copy, so the caller's variable keeps the old value.
        /// </summary>
        private void Close(uint handle)
        {
            int result = RegCloseKey(handle);
            if (result == 0)
            {   handle = 0; }
            else
            {   throw new ExternalException("Error closing RegistryKey"); }
        }
        /// <summary>
        /// The parent is closed before the result is checked, so a failed create still releases it;
        /// newKey is closed only on success, since a failed call leaves it unset.
        /// </summary>
        public void CreateSubKey(string SubKey, string NewSubKey)
        {
            uint newKey = 0;
            uint phkResult = OpenSubKey(SubKey);
            KeyDisposition lpdwStatus = (KeyDisposition)0;
            RegOptions dwOptions = RegOptions.NonVolatile;
            int result = RegCreateKeyEx(phkResult, NewSubKey, 0, null, dwOptions, 0, IntPtr.Zero, ref newKey, ref lpdwStatus);
            Close(phkResult);
            if (result != 0)
            {    throw new ExternalException("An error occured creating the registry key."); }
            Close(newKey);
        }
        /// <summary>
        /// Any nonzero native result, including a key that does not exist, becomes an
        /// ExternalException; on success the caller owns the returned handle and must Close it.
        /// </summary>
        private uint OpenSubKey(string name)
        {
            uint handle = 0;
            int result = RegOpenKeyEx(m_handle, name, 0, 0, ref handle);
            if (result == 0)
            {   return handle;  }
            else
            {   throw new ExternalException("An error occured retrieving the registry key"); }
        }
        /// <summary>
        /// Does the same thing as DeleteSubKey, one RegDeleteKey call on RemoveKey under SubKey, so
        /// whether a key that has children is removed depends on the native function alone.
        /// </summary>
        public void DeleteSubKeyTree(string SubKey, string RemoveKey)
        {
            uint key = OpenSubKey(SubKey);
            int result = RegDeleteKey(key, RemoveKey);
            Close(key);
            if (result != 0)
            {   throw new ExternalException("An error occured deleting the registry key"); }
        }
        public void DeleteSubKey(string SubKey, string RemoveKey)
        {
            uint key = OpenSubKey(SubKey);
            int result = RegDeleteKey(key, RemoveKey);
            Close(key);
            if (result != 0)
            {   throw new ExternalException("An error occured deleting the registry key"); }
        }
        /// <summary>
        /// Walks child indices from zero, reusing one 256-character buffer, and copies each name
        /// only up to the reported length, so no characters left over from a longer earlier name
        /// are included. The result is sorted, so {"b", "a"} comes back as {"a", "b"}, not in
        /// registry order.
        /// </summary>
        public string[] GetSubKeyNames(string SubKey)
        {
            uint key = OpenSubKey(SubKey);
            int result = 0;
            ArrayList alSubKeyNames = new ArrayList();
            int keyIndex = 0;
            char[] subKeyName = new char[256];
            int subKeyLen = subKeyName.Length;
            result = RegEnumKeyEx(key, keyIndex, subKeyName, ref subKeyLen, 0, null, 0, 0);
            while (result != ERROR_NO_MORE_ITEMS)
            {
                alSubKeyNames.Add(new String(subKeyName, 0, subKeyLen));
                keyIndex++;
                
                // Without this reset the size passed in would be the previous name's length, and a
                // longer next name would not fit.
                subKeyLen = subKeyName.Length;
                result = RegEnumKeyEx(key, keyIndex, subKeyName, ref subKeyLen, 0, null, 0, 0);
            }
            Close(key);
            alSubKeyNames.Sort();
            return (string[])alSubKeyNames.ToArray(typeof(string));
        }

        /// <summary>
        /// Only the subkey count from RegQueryInfoKey is used; the class name buffer and the other
        /// out values are filled and then discarded.
        /// </summary>
        public int SubKeyCount(string SubKey)
        {
            uint key = OpenSubKey(SubKey);
            int SubCount,valueCount;
            int maxSubKeyLen,maxClassLen;
            int maxValueNameLen,maxValueLen;
            //initialize classNameSize:
            char[] className = new char[256];
            int classNameSize = className.Length;
            if (RegQueryInfoKey(key, className, ref classNameSize, 0, out SubCount, out maxSubKeyLen, out maxClassLen, out valueCount, out maxValueNameLen, out maxValueLen, 0, 0) == 0)
            {
                Close(key);
                return SubCount;
            }
            else
            {
            Close(key);
                throw new ExternalException("Error retrieving registry properties");
            }
         }
   
        /// <summary>
        /// A missing value gives an empty string rather than null; a value stored as another type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public string GetString(string SubKey,string ValueName)
        {
            Object val = GetValue(SubKey, ValueName);
            if (val == null)
            {   return ""; }
            return (string)val;
        }

        /// <summary>
        /// A missing value gives null here, because GetValue returns null and casting null
        /// succeeds.
        /// </summary>
        public string[] GetStringsArray(string SubKey, string ValueName)
        {
            return (string[])GetValue(SubKey, ValueName);
        }

        public byte[] GetBytesArray(string SubKey, string ValueName)
        {
            return (byte[])GetValue(SubKey, ValueName);
        }

        /// <summary>
        /// Only a value that GetValue returns as a boxed int can be read here: a missing value
        /// unboxes null and throws, and a DWORD shorter than four bytes comes back as a boxed byte,
        /// which fails the int unbox.
        /// </summary>
        public int GetInt(string SubKey, string ValueName)
        {
            return (int)GetValue(SubKey, ValueName);
        }
        /// <summary>
        /// Reads in two passes: the first call with a null buffer learns the type and byte count,
        /// and the second fills an array of exactly that size. Only result 87 from the sizing call
        /// is treated as absent, giving null after the key is closed.
        /// </summary>
        public  object GetValue(string SubKey, string ValueName)
        {
        string[] value ;
        string str;
        RegistryValueKind type = RegistryValueKind.Unknown;
        uint hKey = OpenSubKey(SubKey);
        byte[] dataArray;
        int cbData = 0;

        // Figure out how many bytes to reserve:
        int ret = RegQueryValueEx(hKey, ValueName, 0, ref type, null, ref cbData);
        if (ret == 87) { Close(hKey); return null; }   // ERROR_INVALID_PARAMETER returned when no value is present
        dataArray = new byte[cbData];

        ret = RegQueryValueEx(hKey, ValueName, 0, ref type, dataArray, ref cbData);
        Close(hKey);

        switch (type)
        {
            case RegistryValueKind.REG_BINARY:
                return dataArray;
            case RegistryValueKind.REG_DWORD:
                // A DWORD stored in fewer than four bytes comes back as its first byte, boxed as a
                // byte; otherwise the first four bytes become an int, e.g. bytes 2A 00 00 00 give
                // 42 on a little-endian device.
                if (cbData < 4) 
                    return dataArray[0];
                return BitConverter.ToInt32(dataArray, 0);
            case RegistryValueKind.REG_SZ:
            case RegistryValueKind.REG_EXPAND_SZ: // not handled
                // cbData counts bytes and UTF-16 uses two per character, so "ab" stored as 6 bytes
                // decodes to "ab\0" and cutting at the first null returns "ab". REG_EXPAND_SZ is
                // returned with its variables unexpanded.
                str = Encoding.Unicode.GetString(dataArray, 0, cbData);
                return str.Split('\0')[0];

            case RegistryValueKind.REG_MULTI_SZ:
                str = Encoding.Unicode.GetString(dataArray, 0, cbData);
                // The list ends at its first empty string; an empty list is stored as one null.
                int end = str.IndexOf("\0\0", StringComparison.Ordinal);
                // E.g. "a\0b\0\0" has its first double null at index 3 and splits to {"a", "b"}; a
                // lone "\0" has no double null, trims to empty and gives an empty array; data
                // lacking a double null just loses its trailing nulls.
                str = str.Substring(0, end < 0 ? str.TrimEnd('\0').Length : end);
                value = str.Length == 0 ? new string[0] : str.Split('\0');
                return value;
        }//end switch

        // Reached for any type code the switch does not handle, including Unknown.
        return null;

        }

        /// <summary>
        /// Makes only the sizing call and reads no data, returning the enum member name such as
        /// "REG_SZ". Any nonzero result throws here, whereas GetValue maps 87 to null.
        /// </summary>
        public string GetValueKind(string SubKey, string ValueName)
        {
            uint hKey = OpenSubKey(SubKey);
        RegistryValueKind type = RegistryValueKind.Unknown;
                int cbData = 0;

                int ret = RegQueryValueEx(hKey, ValueName, 0, ref type, null, ref cbData);
                Close(hKey);

                if (ret != 0)
                {

                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Error retrieving value type");
                }
                // Return a string representation of the enumeration value
                return type.ToString();
        }

        /// <summary>
        /// One null is appended before encoding so the byte count includes the terminator: "ab"
        /// becomes 6 bytes. A null Value concatenates to "\0" and is stored as an empty string.
        /// Writing replaces a value of any type under that name.
        /// </summary>
        public void SetStringValue(string SubKey,string ValueName, string Value)
        {
            RegistryValueKind type = RegistryValueKind.REG_SZ;
            byte[] bData = Encoding.Unicode.GetBytes(Value+'\0');
            int cbData = bData.Length;

            uint hKey = OpenSubKey(SubKey);
            int ret = RegSetValueEx(hKey, ValueName, 0, type, bData, cbData);
            Close(hKey);
            if (ret != 0)
            {

                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Error writing to the RegistryKey");
            }
        }

        /// <summary>
        /// The cast keeps the bit pattern in the default unchecked context: -1 is written as FF FF
        /// FF FF, which GetInt reads back as -1.
        /// </summary>
        public void SetDWordValue(string SubKey, string ValueName, int Value)
        {
            RegistryValueKind type = RegistryValueKind.REG_DWORD;
            byte[] bData = BitConverter.GetBytes((UInt32)Value);
            int cbData = bData.Length;

            uint hKey = OpenSubKey(SubKey);
            int ret = RegSetValueEx(hKey, ValueName, 0, type, bData, cbData);
            Close(hKey);

            if (ret != 0)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Error writing to the RegistryKey");
            
            }
        }

        /// <summary>
        /// A null array throws when its Length is read, before any key is opened.
        /// </summary>
        public void SetBinaryValue(string SubKey, string ValueName, byte [] Value)
        {
            RegistryValueKind type = RegistryValueKind.REG_BINARY;
            byte[] bData = Value;
            int cbData = bData.Length;

            uint hKey = OpenSubKey(SubKey);
            int ret = RegSetValueEx(hKey, ValueName, 0, type, bData, cbData);
            Close(hKey);

            if (ret != 0)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Error writing to the RegistryKey");
            
            }
        }
        /// <summary>
        /// Each string gets its own null and one more null ends the list: {"a", "b"} becomes
        /// "a\0b\0\0", 10 bytes, and an empty array becomes a single null, which GetValue decodes
        /// back to an empty array. An empty string inside the array reads back as the end of the
        /// list, so later entries are lost.
        /// </summary>
        public void SetMultiStringValue(string SubKey, string ValueName, string[] Value)
        {
            RegistryValueKind type = RegistryValueKind.REG_MULTI_SZ;
            byte[] bData ;
            StringBuilder regSZEncoding = new StringBuilder();
                foreach (string str in Value)
                {
                    regSZEncoding.Append(str + '\0');
                }
                regSZEncoding.Append('\0');

                // Convert the built entry into a Unicode byte array:
                bData = Encoding.Unicode.GetBytes(regSZEncoding.ToString());
                // and the final byte size of the entry:
                int cbData =bData.Length;

        uint hKey = OpenSubKey(SubKey);
        int ret = RegSetValueEx(hKey, ValueName, 0, type, bData, cbData);
        Close(hKey);

        if (ret != 0)
        {

            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Error writing to the RegistryKey");
        }
   
   }

        /// <summary>
        /// Only result 87 raises an exception; any other nonzero result returns without a sign of
        /// failure.
        /// </summary>
        public void DeleteValue(string SubKey, string ValueName)
        {
            uint hKey = OpenSubKey(SubKey);
            int ret = RegDeleteValue(hKey, ValueName);
            Close(hKey);
            if (ret == 87)
            {   throw new ArgumentException("name is not a valid reference to a value (and throwOnMissingValue is true) or name is null"); }
        }

        /// <summary>
        /// Same index walk as GetSubKeyNames, but over value names; type and data are not
        /// requested, and the names come back sorted.
        /// </summary>
        public string[] GetValueNames(string SubKey)
        {
            uint key = OpenSubKey(SubKey);
            int result = 0;
            ArrayList alValues = new ArrayList();
            int valueIndex = 0;
            char[] valueName = new char[256];
            int valueLen = valueName.Length;
            result = RegEnumValue(key, valueIndex, valueName, ref valueLen, 0, 0, null, 0);
            while (result != ERROR_NO_MORE_ITEMS)
            {
                alValues.Add(new String(valueName, 0, valueLen));
                valueIndex++;

                valueLen = valueName.Length;
                result = RegEnumValue(key, valueIndex, valueName, ref valueLen, 0, 0, null, 0);
            }
            Close(key);
            alValues.Sort();
            return (string[])alValues.ToArray(typeof(string));
        }
        /// <summary>
        /// Makes the same RegQueryInfoKey call as SubKeyCount but returns the value count.
        /// </summary>
        public int ValueCount(string SubKey)
        {
            uint key = OpenSubKey(SubKey);
        int SubCount,valueCount;
        int maxSubKeyLen,maxClassLen;
        int maxValueNameLen,maxValueLen;
            //initialize classNameSize:
            char[] className = new char[256];
            int classNameSize =className.Length ;
            if (RegQueryInfoKey(key, className,
            ref classNameSize, 0, out SubCount, out maxSubKeyLen, out maxClassLen, out valueCount,
            out maxValueNameLen, out maxValueLen, 0, 0) == 0)
        {
            Close(key);
            return valueCount;
        }
        else
        {
            Close(key);
            throw new ExternalException("Error retrieving registry properties");

        }

        }

        #region IDisposable Members

        /// <summary>
        /// Does nothing: no opened handle outlives a method call, and the root in m_handle is never
        /// closed.
        /// </summary>
        public void Dispose()
        {
         }
        #endregion
    }
}
