/*
 * Converts a translation file between JSON and YAML, choosing the direction from the extension of
 * the single path given on the command line. Main checks the argument and stores the source path,
 * its directory and its base name in static fields. The two converters and LogError read those
 * fields to build output paths beside the source. JSON becomes a YAML mapping with one top-level
 * key, the language postfix, that holds the key/value pairs; YAML goes back to a JSON object with
 * LanguagePostfix and an entry array. Every failure is printed, written to a .log file, and its
 * code becomes the process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace YANLJSONConverter
{
    internal class YAMLJSONConverter
    {
        #region ExitCodes

        /// <summary>
        /// Exit codes returned from Main: 0 on success, 1 when the content cannot be converted, 2
        /// for a wrong argument or path.
        /// </summary>
        public const int ALL_OK          = 0;
        public const int UNKNOWN_ERROR   = -1;
        public const int PARSING_ERROR   = 1;
        public const int BAD_ARGUMENTS   = 2;

        #endregion

        /// <summary>
        /// Main sets these before converting, but LogError can run earlier, so the defaults matter:
        /// a wrong argument count or a missing file logs to "error.log" in the working directory,
        /// since combining "" with a name gives the bare name.
        /// </summary>
        private static string _sourceFile = "";
        private static string _directoryPath = "";
        private static string _fileName = "error";

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                return LogError("Только один параметр с полным путём к файлу json или yml", BAD_ARGUMENTS);
            }

            _sourceFile = args[0];
            if (!File.Exists(_sourceFile))
            {
                return LogError("Такого файла не существует по указанному пути:\n" + _sourceFile, BAD_ARGUMENTS);
            }

            _directoryPath = Path.GetDirectoryName(_sourceFile);
            _fileName = Path.GetFileNameWithoutExtension(_sourceFile);
            // The match is exact and case-sensitive, so ".yaml" or ".JSON" falls to the default
            // branch.
            switch (Path.GetExtension(_sourceFile))
            {
                case ".yml":
                    return YAMLToJSON();
                case ".json":
                    return JSONToYAML();
                default:
                    return LogError("Принимаются только файлы с расширениями json или yml\n" + _sourceFile, BAD_ARGUMENTS);
            }
        }

        /// <summary>
        /// Overwrites &lt;name&gt;.yml in the source directory; returns before writing anything if
        /// parsing or the duplicate check fails.
        /// </summary>
        private static int JSONToYAML()
        {
            string json = File.ReadAllText(_sourceFile);
            TranslationFileContent translationFileContent = null;
            try
            {
                translationFileContent = JsonConvert.DeserializeObject<TranslationFileContent>(json);
            }
            catch (JsonException e)
            {
                return LogError("Не могу прочитать файл перевода " + _sourceFile + "\n" + e.Message, PARSING_ERROR);
            }
            // An empty document deserializes to null, and "{}" leaves the list null.
            if (translationFileContent?.TranslateEntriesList == null)
            {
                return LogError("Пустой файл? А вы тот ещё затейник", PARSING_ERROR);
            }
            // Object keys let the serializer write the postfix as the single top-level mapping
            // key, with the entries nested under it.
            Dictionary<object, object> resultedDictionary = new Dictionary<object, object>();
            Dictionary<string, string> language = new Dictionary<string, string>();
            foreach (var item in translationFileContent.TranslateEntriesList)
            {
                // Two JSON entries with the same key stop the conversion.
                if (language.ContainsKey(item.Key))
                {
                    return LogError("Ключ " + item.Key + " встречается в файле больше одного раза", PARSING_ERROR);
                }
                // Null and empty values both become "", so every key is written with a string
                // value.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    language.Add(item.Key, item.Value);
                }
                else
                {
                    language.Add(item.Key, "");
                }
            }
            resultedDictionary[translationFileContent.LanguagePostfix] = language;

            // Quotes strings only where needed, for example so that a value such as "true" or
            // "123" reads back as text rather than a boolean or number.
            ISerializer serial = new SerializerBuilder().WithQuotingNecessaryStrings().Build();
            string resYml = serial.Serialize(resultedDictionary);

            File.WriteAllText(Path.Combine(_directoryPath, _fileName + ".yml"), resYml, Encoding.UTF8);
            return ALL_OK;
        }

        /// <summary>
        /// Overwrites &lt;name&gt;.json in the source directory; the YAML must have exactly one
        /// top-level key that the file name ends with.
        /// </summary>
        private static int YAMLToJSON()
        {
            string yaml = File.ReadAllText(_sourceFile);

            IDeserializer deserializer = new DeserializerBuilder().Build();

            // Strips the version digits after an entry's key ("key:0 "), and leaves values alone.
            yaml = Regex.Replace(yaml, @"^(\s*[^\s:]+):\d+(?=\s|$)", "$1:", RegexOptions.Multiline);

            Dictionary<object, object> yamlRoot = null;
            try
            {
                yamlRoot = deserializer.Deserialize<Dictionary<object, object>>(yaml);
            }
            catch (YamlException e)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("Не могу прочитать файл перевода " + _sourceFile);
                stringBuilder.AppendLine(string.Format("Ошибка где-то в строке {0}.", e.Start.Line));
                stringBuilder.AppendLine("Проверьте экранирование кавычек (замените в этой строке все \" на \\\")");

                // Equal start and end columns mean the parser reported a single position, so the
                // message names one column instead of a range.
                if (e.Start.Column == e.End.Column)
                {
                    stringBuilder.AppendLine(string.Format("Вероятнее всего это будет первая кавычка будет перед столбцом {0} (позиция с начала файла {1})",
                        e.Start.Column, e.Start.Index));
                    stringBuilder.AppendLine("Но это не точно");
                }
                else
                {
                    stringBuilder.AppendLine(string.Format("Возможно где-то между столбцом {0} (позиция с начала файла {1}) и {2} ({3}).",
                        e.Start.Column, e.Start.Index, e.End.Column, e.End.Index));
                }
                return LogError(stringBuilder.ToString(), PARSING_ERROR);
            }
            
            if (yamlRoot == null)
            {
                return LogError("Пустой файл? А вы тот ещё затейник", PARSING_ERROR);
            }

            // Zero keys or several keys at the top level both fail here; the usual cause is wrong
            // indentation that lifts entries to the root.
            if (yamlRoot.Keys.Count != 1)
            {
                return LogError("У вас слишком много или недостаточно ключей. Проверьте пробелы перед строками", PARSING_ERROR);
            }

            // Given the check above, this loop runs once, so only one JSON file is written.
            foreach (var keyPair in yamlRoot)
            {
                string languagePostfix = keyPair.Key.ToString();
                // The check is a suffix match, so a file named "menu_l_russian" passes for the key
                // "l_russian".
                if (!_fileName.EndsWith(languagePostfix))
                {
                    return LogError("Постфикс имени файла не совпадает с первой строкой в файле. Вы точно 'l_russian'?", PARSING_ERROR);
                }
                Dictionary<object, object> language = null;
                try
                {
                    // A scalar or list under the postfix fails the cast; a postfix line with
                    // nothing under it deserializes to null and is caught below.
                    language = (Dictionary<object, object>) keyPair.Value;
                }
                catch (InvalidCastException)
                {
                    return LogError("ololo", PARSING_ERROR);
                }
                if (language == null)
                {
                    return LogError("ololo", PARSING_ERROR);
                }
                List<TranslateEntry> translateEntriesList = new List<TranslateEntry>();
                foreach (var languagePair in language)
                {
                    // A null YAML value ("key:") is written as an empty string.
                    translateEntriesList.Add(new TranslateEntry
                    {
                        Key = languagePair.Key.ToString(),
                        Value = languagePair.Value?.ToString() ?? ""
                    });
                }

                TranslationFileContent translationFileContent = new TranslationFileContent
                {
                    LanguagePostfix = languagePostfix,
                    TranslateEntriesList = translateEntriesList.ToArray()
                };

                // Serialized with default settings, so the JSON comes out on one line without
                // indentation.
                File.WriteAllText(Path.Combine(_directoryPath, _fileName + ".json"),
                    JsonConvert.SerializeObject(translationFileContent), Encoding.UTF8);

            }
            return ALL_OK;
        }

        /// <summary>
        /// Writes to standard output rather than the error stream, and replaces any earlier .log
        /// file for the same base name.
        /// </summary>
        private static int LogError(string errorString, int exitCode)
        {
            Console.Out.Write(errorString);
            Console.Out.Flush();
            
            File.WriteAllText(Path.Combine(_directoryPath, _fileName + ".log"), errorString);
            
            return exitCode;
        }
    }

    #region Classes

    class TranslationFileContent
    {
        public string LanguagePostfix;
        public TranslateEntry[] TranslateEntriesList;
    }

    class TranslateEntry
    {
        public string Key;
        public string Value;
    }

    #endregion
    
}
