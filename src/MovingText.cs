/*
 * Turns a string of timed words into karaoke-style rich text for a UI Text. Parse reads each
 * "(...)" group that holds a bracketed word and a bracketed time into an ordered token list.
 * GenerateText then renders all words for a given time and wraps the latest word already reached
 * in a color tag. Parse has to run first, because GenerateText returns an empty string while the
 * token list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class MovingText : MonoBehaviour
{
    private List<Token> tokens = new List<Token>();
    public Text m_Text;
    public Color m_HighlightColor;

    /// <summary>
    /// The setter is write-only, and GenerateText never assigns m_Text, so its result appears on
    /// screen only once it is passed in here.
    /// </summary>
    public string Text
    {
        set
        {
            m_Text.text = value;
        }
    }
    
    public class Token
    {   
        public string word;
        public float time;
    }

    public void Parse(string text)
    {
        tokens.Clear();
        // All spaces are stripped before matching, so no word can keep a literal space.
        text = text.Replace(" ", string.Empty);
        MatchCollection matches = Regex.Matches(text, @"\([^\(\)]*\)");

        foreach (var match in matches)
        {
            MatchCollection submatches = Regex.Matches(match.ToString(), @"\[[^\[\]]*\]");
            // Groups with fewer than two bracketed parts are dropped. The first part becomes the
            // word, and every later part overwrites the time, so the last one wins: "([Hi][0.5])"
            // gives the word Hi at 0.5.
            if (submatches.Count >= 2)
            {
                Token token = new Token();
                int index = 0;
                foreach (var submatch in submatches)
                {
                    string str = submatch.ToString();
                    str = str.TrimStart('[');
                    str = str.TrimEnd(']');
                    if (index == 0)
                    {
                        token.word = str;
                    }
                    else
                    {
                        // Invariant culture expects a dot as the decimal separator, and text that
                        // is not a number makes Convert.ToSingle throw.
                        token.time = System.Convert.ToSingle(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    index += 1;
                }
                tokens.Add(token);
            }
        }
    }

    public string GenerateText(float time)
    {
        if (tokens.Count == 0) return string.Empty;

        string color = string.Format("#{0}", MiscUtil.ColorToHex(m_HighlightColor));
        string text = string.Empty;
        int i = 0;
        // Words are visited in list order until the first one whose time lies beyond the given
        // time, and tokens are never sorted, so their times must ascend. With Hi at 0.5, there at
        // 1.2 and time 0.8, the result is "<color=#…>Hi</color> there "; at time 0.2 no word has
        // been reached and none is highlighted.
        while (i < tokens.Count)
        {
            if (tokens[i].time <= time + Mathf.Epsilon)
            {
                Token next = i < tokens.Count - 1 ? tokens[i + 1] : null;
                if(next == null || next.time > (time + Mathf.Epsilon))
                {
                    text += string.Format("<color={0}>{1}</color> ", color, Regex.Unescape(tokens[i].word));
                }
                else
                {
                    text += string.Format("{0} ", Regex.Unescape(tokens[i].word));
                }
            }
            else
            {
                break;
            }
            i++;
        }

        // The words not yet reached are appended without color, and every word, the last included,
        // is followed by a space.
        while (i < tokens.Count)
        {
            text += string.Format("{0} ", Regex.Unescape(tokens[i].word));
            i++;
        }
        return text;
    }
}
