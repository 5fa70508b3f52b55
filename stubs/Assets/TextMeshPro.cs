// Stand-in for the TextMesh Pro text asset: TextMeshPro component and its text info.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text;
        public Color color = Color.white;
        public Color32 faceColor = new Color32(255, 255, 255, 255);
        public Color32 outlineColor = new Color32(0, 0, 0, 255);
        public bool isOverlay;
        public int maxVisibleCharacters = 99999;

        /// <summary>Laid out from the current text: one entry per character, lines split at '\n'
        /// (a line feed belongs to the line it ends).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                string s = text ?? "";
                var info = new TMP_TextInfo { characterCount = s.Length, characterInfo = new TMP_CharacterInfo[s.Length] };
                short line = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    info.characterInfo[i].character = s[i];
                    info.characterInfo[i].lineNumber = line;
                    if (s[i] == '\n') line++;
                }
                return info;
            }
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public short lineNumber;
    }
}
