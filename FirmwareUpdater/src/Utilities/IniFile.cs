using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FirmwareUpdater.Utilities {
	/// <remarks>
	/// Class for accessing INI files including: reading and writing values, and
	/// retrieving a list of sections and keys.
	/// </remarks>
	public class IniFile {
		#region Instance Variables

		/// <summary>
		/// location and name of .ini file
		/// </summary>
		private string _filenameAndPath;

		/// <summary>
		/// Object for locking all multi-threading across sections
		/// </summary>
		private readonly object _syncLock = new object();

		/// <summary>
		/// _sections[sectionName][key] = value
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// True if cache needs to be refreshed
		/// </summary>
		private bool _lazy;

		/// <summary>
		/// True if the cache has been modified
		/// </summary>
		private bool _cacheModified;

		#endregion
		#region Construction / Destruction

		/// <summary>
		/// Create instance of .ini file for working with.
		/// </summary>
		public IniFile(string filenameAndPath) {
			Initialize(filenameAndPath, false);
		}

		public IniFile(string filenameAndPath, bool lazy) {
			Initialize(filenameAndPath, lazy);
		}

		void Initialize(string filenameAndPath, bool lazy) {
			_filenameAndPath = filenameAndPath;
			_lazy = lazy;
			if (!_lazy)
				Refresh();
		}

		#endregion
		#region Cache switching

		private void Refresh() {
			lock (_syncLock) {
				StreamReader stream = null;
				try {
					if (!File.Exists(_filenameAndPath))
						return;
					_sections.Clear(); // needs to be done before each Refresh
					try {
						stream = new StreamReader(_filenameAndPath);
					} catch (FileNotFoundException) {
						return;
					}
					Dictionary<string, string> tempSection = null;
					string input;
					while ((input = stream.ReadLine()) != null) {
						input = input.Trim();
						if (input.StartsWith("[") && input.EndsWith("]")) {
							// section heading!
							if (input.Length > 2) {
								string sectionName = input.Substring(1, input.Length - 2);
								// section already exists? if so, then invalidate the section heading!
								if (_sections.ContainsKey(sectionName)) {
									tempSection = null;
								} else {
									tempSection = new Dictionary<string, string>();
									_sections.Add(sectionName, tempSection);
								}
							}
						} else if (tempSection != null) {
							// name/value pair!
							int separatorPos = input.IndexOf('=');
							if (separatorPos > 0) {
								int length = input.Length - separatorPos - 1;
								string key = input.Substring(0, separatorPos).Trim();
								// if the key is blank, or already exists, then the name/value pair is invalid!
								if ((key.Length > 0) && (!tempSection.ContainsKey(key))) {
									string value = (length > 0) ? input.Substring(separatorPos + 1, length).Trim() : "";
									tempSection.Add(key, value);
								}
							}
						}
					}
				} finally {
					if (stream != null)
						stream.Close();
				}
			} // lock
		}

		public void Flush() {
			lock (_syncLock) {
				if (!_cacheModified)
					return;
				StreamWriter stream = new StreamWriter(_filenameAndPath);
				try {
					bool needSectionSeparator = false;
					foreach (KeyValuePair<string, Dictionary<string, string>> section in _sections) {
						var tempSection = section.Value;
						if (needSectionSeparator)
							stream.WriteLine();
						needSectionSeparator = true;
						stream.Write('[');
						stream.Write(section.Key);
						stream.WriteLine(']');
						foreach (var kvp in tempSection) {
							stream.Write(kvp.Key);
							stream.Write('=');
							stream.WriteLine(kvp.Value);
						}
					}
				} finally {
					stream.Close();
				}
				_cacheModified = false; // not cache Flush does not refresh from file
			} // lock
		}

		#endregion
		#region String Values

		/// <summary>
		/// Returns the value for the given section, key pair.
		/// </summary>
		/// <param name="sectionName">Section name</param>
		/// <param name="key">Key Name</param>
		/// <param name="defaultValue">Value if Key Name is not found</param>
		/// <returns></returns>
		public string GetValue(string sectionName, string key, string defaultValue) {
			lock (_syncLock) {
				if (_lazy) {
					_lazy = false;
					Refresh();
				}
				Dictionary<string, string> tempSection;
				string tempValue;
				if (!_sections.TryGetValue(sectionName, out tempSection))
					return defaultValue;
				if (!tempSection.TryGetValue(key, out tempValue))
					return defaultValue;
				return tempValue;
			}
		}

		/// <summary>
		/// Sets the value for the given section, key pair.
		/// </summary>
		/// <param name="sectionName">Section name</param>
		/// <param name="key">Key Name</param>
		/// <param name="value">Value to set</param>
		public void SetValue(string sectionName, string key, string value) {
			lock (_syncLock) {
				if (_lazy) {
					_lazy = false;
					Refresh();
				}
				_cacheModified = true;
				Dictionary<string, string> tempSection;
				if (!_sections.TryGetValue(sectionName, out tempSection)) {
					tempSection = new Dictionary<string, string>();
					_sections.Add(sectionName, tempSection);
				}
				if (tempSection.ContainsKey(key))
					tempSection.Remove(key);
				tempSection.Add(key, value);
			}
		}

		/// <summary>
		/// Encode a byte array into a hex string.
		/// </summary>
		/// <param name="byteArray">Byte array to encode</param>
		/// <returns>String holding the encoded Hex digits</returns>
		private static string EncodeByteArray(IEnumerable<byte> byteArray) {
			if (byteArray == null)
				return null;
			var sb = new StringBuilder();
			foreach (byte b in byteArray) {
				// Get the string value of the current byte converted to base 16
				string valueStr = Convert.ToString(b, 16);
				int valueLen = valueStr.Length;
				if (valueLen > 2) {
					// Shorten the string to include only the last two characters
					sb.Append(valueStr.Substring(valueLen - 2, 2));
					continue;
				}
				if (valueLen < 2)
				// (we have a single character) prepend 0 to the string
					sb.Append("0");
				sb.Append(valueStr);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decode a string of Hex digits into a byte array.
		/// </summary>
		/// <param name="value">String holding the encoded Hex digits</param>
		/// <returns>Byte array holding the decoded value</returns>
		/// <exception cref="FormatException">If invalid string</exception>
		private static byte[] DecodeByteArray(string value) {
			if (value == null)
				return null;
			int valueLen = value.Length;
			if (valueLen < 2)
				return new byte[0];
			valueLen /= 2; // // Two characters per byte, so our decoded array is has half the Hex character count
			var byteArray = new byte[valueLen];
			for (int i = 0; i < valueLen; i++) // Two characters per byte - so iterate by twos
				byteArray[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
			return byteArray;
		}

		#endregion
		#region Boolean Values

		public bool GetValue(string sectionName, string key, bool defaultValue) {
			string value = GetValue(sectionName, key, defaultValue.ToString(CultureInfo.InvariantCulture));
			return value.StrToBool(defaultValue);
		}

		public int GetValue(string sectionName, string key, int defaultValue) {
			string value = GetValue(sectionName, key, defaultValue.ToString(CultureInfo.InvariantCulture));
			return value.StrToInt(defaultValue);
		}

		public double GetValue(string sectionName, string key, double defaultValue) {
			string value = GetValue(sectionName, key, defaultValue.ToString(CultureInfo.InvariantCulture));
			return value.StrToDouble(defaultValue);
		}

		public byte[] GetValue(string sectionName, string key, byte[] defaultValue) {
			string value = GetValue(sectionName, key, EncodeByteArray(defaultValue));
			try {
				return DecodeByteArray(value);
			} catch (FormatException) {
				return defaultValue;
			}
		}

		public void SetValue(string sectionName, string key, bool value) {
			SetValue(sectionName, key, value ? "1" : "0");
		}

		public void SetValue(string sectionName, string key, int value) {
			SetValue(sectionName, key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void SetValue(string sectionName, string key, double value) {
			SetValue(sectionName, key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void SetValue(string sectionName, string key, byte[] value) {
			SetValue(sectionName, key, EncodeByteArray(value));
		}
		#endregion
	}
}
