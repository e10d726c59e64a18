/*
 * Generates the SoundId enum source file from sound effect groups. Each effect with a non-empty
 * name becomes a line "Name = id," in a file under the Assets data path. FormatEnumName turns each
 * name into PascalCase. The comma is stripped from the last entry, and the file is recreated
 * before the lines are appended one by one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class WriteSoundIds : MonoBehaviour
{
    private const string FileLocationInAssets = "/Scripts/Mobile Heroes/Sound/";

    public static void WriteSoundIdEnums(List<SoundEffectGroup> soundEffectGroups)
    {
        if (soundEffectGroups == null)
        {
            Debug.LogWarning("Unable to write SoundId-Enums, given Sound-List is null!");
            return;
        }

        string assetsPath = Application.dataPath;
        string filePath = assetsPath + FileLocationInAssets + "SoundIds.cs";
        var fileContent = new List<string>();
        fileContent.Add("public enum SoundId {");

        foreach (SoundEffectGroup group in soundEffectGroups)
        {
            foreach (SoundEffect effect in group.Sounds)
            {
                if (string.IsNullOrEmpty(effect.UniqueName))
                {
                    Debug.LogWarning("Unable to add SoundId " + effect.UniqueSoundId + " to SoundId-Enums, because 'UniqueName' is null!");
                    continue;
                }

                string enumValue = "\t" + FormatEnumName(effect.UniqueName) + " = " + effect.UniqueSoundId;
                enumValue += ",";
                fileContent.Add(enumValue);
            }
        }

        // Replace removes every comma in the last line; with no entries the opening line has no
        // comma and stays as it is.
        fileContent[fileContent.Count - 1] = fileContent.Last().Replace(",", string.Empty);
        fileContent.Add("}");

        // File.Create creates or truncates the file, and the using block closes it at once, so the
        // appends below start from an empty file.
        using (File.Create(filePath))
        {
        }

        foreach (string line in fileContent)
        {
            File.AppendAllText(filePath, line + Environment.NewLine);
        }
    }

    private static string FormatEnumName(string enumName)
    {
        // Dots, spaces and underscores split the words and are dropped, and each word's first
        // letter is capitalised: "ui button.click" becomes "UiButtonClick". Empty pieces from
        // repeated separators add nothing.
        string[] nameSubStrings = enumName.Split(new [] { '.', ' ', '_' });

        for (int i = 0; i < nameSubStrings.Length; i++)
        {
            if (string.IsNullOrEmpty(nameSubStrings[i])) continue;
            string nameSub = nameSubStrings[i];
            nameSubStrings[i] = char.ToUpper(nameSub[0]) + (nameSub.Length > 1 ? nameSub.Substring(1, nameSub.Length - 1) : string.Empty);
        }

        string formatedName = string.Empty;
        for (int i = 0; i < nameSubStrings.Length; i++)
        {
            formatedName += nameSubStrings[i];
        }

        return formatedName;
    }
}
