using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.WebPKI.API
{
	/// <summary>
	/// As configuraões de um cliente.
	/// </summary>
	public static class Config
	{
		/// <summary>
		/// O nome do produto.
		/// </summary>
		/// <remarks>
		/// O nome do produto é usado tanto na construção do caminho para o config file local quanto na geração do token de autenticação.
		/// </remarks>
		public static string ProductName {
			// Throws until a product name has been assigned; assigning null brings that state
			// back.
			get {
				if (_ProductName == null) throw new InvalidOperationException(StringResolver.GetString(1677252159));
				return _ProductName;
			}
			set {
				_ProductName = value;
			}
		}
		static string _ProductName;

		/// <summary>
		/// O nome do produto usado na exibição.
		/// </summary>
		public static string ProductDisplayName {
			get {
				if (_ProductDisplayName == null) throw new InvalidOperationException(StringResolver.GetString(1677252133));
				return _ProductDisplayName;
			}
			set {
				_ProductDisplayName = value;
			}
		}
		static string _ProductDisplayName;

		/// <summary>
		/// Chave de sistema para leitura de configuração comum de cliente.
		/// </summary>
		public static RegistryKey AppRegKey {
			// Throws until a key has been assigned. The setter only stores the reference, so
			// whoever opened the key keeps responsibility for it.
			get {
				if (_AppRegKey == null) throw new InvalidOperationException(StringResolver.GetString(1677252346));
				return _AppRegKey;
			}
			set {
				_AppRegKey = value;
			}
		}
		static RegistryKey _AppRegKey;

		/// <summary>
		/// O diretório raiz do appdata.
		/// </summary>
		/// <remarks>Se não atribuído, o valor default é o do diretório LocalApplicationData da máquina do usuário.</remarks>
		public static string AppDataRootPath {
			get {
				// Null falls back to the user's local application data folder, resolved again on
				// every read, so assigning null restores the default.
				return _AppDataRootPath ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}
			set {
				_AppDataRootPath = value;
			}
		}
		static string _AppDataRootPath;

		/// <summary>
		/// O diretório appdata da companhia (vendor).
		/// </summary>
		public static string CompanyAppDataPath {
			get {
				return Path.Combine(AppDataRootPath, BuildConfig.VendorName);
			}
		}


		/// <summary>
		/// O arquivo de configuração local que contém as preferences para a configuração a ser usada.
		/// </summary>
		public static string ConfigFilePath {
			get {
				// Like the log and cancel file paths, this depends on ProductName and throws the
				// same way until it is set.
				return Path.Combine(CompanyAppDataPath, ProductName + StringResolver.GetString(1677252335));
			}
		}

		/// <summary>
		/// O caminho do arquivo que o componente Client grava para registro de log que ficará a cargo do cliente descartar e/ou
		/// enviar para a Melsano quando necessário para fins de suporte.
		/// </summary>
		public static string LogFilePath {
			get {
				return Path.Combine(CompanyAppDataPath, ProductName + StringResolver.GetString(1677252250));
			}
		}

		/// <summary>
		/// O arquivo real de cancelamento local.
		/// </summary>
		public static string CancelFilePath {
			get {
				return Path.Combine(CompanyAppDataPath, ProductName + StringResolver.GetString(1677252241));
			}
		}

		/// <summary>
		/// Sempre faz rastro, desconsiderando configuração.
		/// </summary>
		public static bool ForceTrace {
			get {
				// Read once and cached for the process. A missing key or any read or parse failure
				// caches false, and later edits to the config file are not seen.
				if (!_ForceTrace.HasValue) {
					bool value;
					if (tryGetBoolSettingFromConfigFile(StringResolver.GetString(1677252227), out value)) {
						_ForceTrace = value;
					} else {
						_ForceTrace = false;
					}
				}
				return _ForceTrace.Value;
			}
		}
		static bool? _ForceTrace;


		/// <summary>
		/// Valor que faz a classe Util logar trace internamente.
		/// </summary>
		public static bool Trace {
			get {
				// Setting false cannot turn tracing off while ForceTrace is true.
				return _Trace || ForceTrace;
			}
			set {
				_Trace = value;
			}
		}
		static bool _Trace;

		static Dictionary<string, string> _Settings;

		static void readSettings() {
			// Loaded at most once. A missing file leaves an empty map, so every lookup simply
			// finds no key.
			if (_Settings != null) return;
			if (File.Exists(ConfigFilePath)) {
				_Settings = ConfigFile.Load(ConfigFilePath, true);
			} else {
				// Config file doesn't exists
				_Settings = new Dictionary<string, string>();
			}
		}

		/// <summary>
		/// Expects readSettings to have run first, since it writes whatever _Settings holds.
		/// </summary>
		static void saveSettings() {
			ConfigFile.Save(ConfigFilePath, _Settings);
		}

		static bool tryGetBoolSettingFromConfigFile(string key, out bool value) {
			value = false;
			// Any failure, including an unparsable value, is logged and reported as a missing
			// setting with value left false.
			try {
				readSettings();
				if (!_Settings.ContainsKey(key)) {
					return false;
				}
				var val = _Settings[key];
				value = parseBool(val);
				return true;
			} catch (Exception e) {
				Util.Log(string.Format(StringResolver.GetString(1677252287), key, e));
				return false;
			}
		}

		static bool parseBool(string s) {
			bool value;
			// Accepts true and false in any case, with surrounding whitespace.
			if (bool.TryParse(s, out value)) {
				return value;
			}
			// Two other spellings are also accepted, and only the second one means true. Anything
			// else throws.
			if (s == StringResolver.GetString(1677250942) || s == StringResolver.GetString(1677250934)) {
				return s == StringResolver.GetString(1677250934);
			}
			throw new Exception(string.Format(StringResolver.GetString(1677250926), s));
		}
	}

	/// <summary>
	/// Utilitário para leitura e extração de configurações de um arquivo de propriedades.
	/// </summary>
	class ConfigFile {
		/// <summary>
		/// Reading and writing both use the system's default code page, so a file only reads back
		/// the same on machines with the same setting.
		/// </summary>
		static System.Text.Encoding _Encoding = System.Text.Encoding.Default;

		/// <summary>
		/// Carrega o arquivo de configuração de propriedades.
		/// </summary>
		/// <param name="path">O caminho do arquivo a ser carregado</param>
		/// <param name="ignoreInvalidLines">
		/// Indica se um arquivo de configuração que contenha linhas que não podem ser identificadas como comentário (#)
		/// ou como par nome=valor deve gerar um erro ou se elas devem simplesmente ser ignoradas.
		/// </param>
		/// <returns>O <see cref="Dictionary{TKey, TValue}"/> com os pares propriedade=valor contidos no arquivo.</returns>
		public static Dictionary<string, string> Load(string path, bool ignoreInvalidLines = true) {
			if (!File.Exists(path)) {
				throw new FileNotFoundException(StringResolver.GetString(1677250829) + path);
			}
			// Keys compare without case, so names that differ only in case collapse, and a later
			// line overwrites an earlier one with the same name.
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string[] lines = File.ReadAllLines(path, _Encoding);
			foreach (var line in lines) {
				// Comment lines are recognised after leading whitespace is trimmed.
				if (line.Trim().StartsWith(StringResolver.GetString(1677250868))) continue;
				var m = System.Text.RegularExpressions.Regex.Match(line, StringResolver.GetString(1677250860));
				if (m.Success) {
					// Group 1 is the name and group 2 the value, both trimmed.
					result[m.Groups[1].Value.Trim()] = m.Groups[2].Value.Trim();
				} else if (!ignoreInvalidLines) {
					throw new Exception(StringResolver.GetString(1677251027) + line);
				}
			}
			return result;
		}

		/// <summary>
		/// Salva o arquivo de configuração de propriedades.
		/// </summary>
		/// <param name="path">O caminho do arquivo a ser salvo</param>
		/// <param name="props">As propriedades em par nome=valor. O nome não pode conter o caractere igual ('=').</param>
		public static void Save(string path, Dictionary<string, string> props) {
			// Only the pairs are written. Comments and ignored lines from a loaded file are lost,
			// and the order follows dictionary enumeration.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (var prop in props) {
				// Checked while the text is being built, so an invalid name throws before the file
				// is touched.
				if (prop.Key.Contains('=')) {
					// Name cannot contain '='
					throw new Exception(StringResolver.GetString(1677251066));
				}
				sb.AppendFormat(StringResolver.GetString(1677250963), prop.Key, prop.Value);
				sb.AppendLine();
			}
			File.WriteAllText(path, sb.ToString(), _Encoding);
		}
	}
}
