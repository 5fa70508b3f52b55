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

        TMP_TextInfo info = new TMP_TextInfo { characterInfo = new TMP_CharacterInfo[0] };

        /// <summary>The text as last laid out (empty before the first layout).</summary>
        public TMP_TextInfo textInfo { get { return info; } }

        /// <summary>Lays the current text out now: one entry per character, lines split at '\n'
        /// (a line feed belongs to the line it ends). The text is also laid out when drawn, after
        /// LateUpdate.</summary>
        public void ForceMeshUpdate()
        {
            string s = text ?? "";
            info = new TMP_TextInfo { characterCount = s.Length, characterInfo = new TMP_CharacterInfo[s.Length] };
            short line = 0;
            for (int i = 0; i < s.Length; i++)
            {
                info.characterInfo[i].character = s[i];
                info.characterInfo[i].lineNumber = line;
                if (s[i] == '\n') line++;
            }
        }

        void LateUpdate() { ForceMeshUpdate(); }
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
