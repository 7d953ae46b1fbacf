/*
 * Turns a timed script into rich text for karaoke-style captions. Parse reads entries shaped like
 * "([word][seconds])" into an ordered token list. GenerateText, given the current playback time,
 * wraps the leading tokens that are due in a color tag, and returns an empty string until Parse
 * has produced tokens.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlarel.English
{
    public class DialogElement : MonoBehaviour
    {
        public Image m_Avatar;
        public Text m_Text;
        public Color m_HighlightColor;

        private List<Token> tokens = new List<Token>();

        public Sprite Avatar
        {
            set { m_Avatar.sprite = value; }
        }

        public string Text
        {
            set { m_Text.text = value; }
        }

        public void Parse(string text)
        {
            tokens.Clear();
            // Spaces are stripped first, so "( [Hi] [1] )" parses like "([Hi][1])" and no word can
            // contain a space.
            text = text.Replace(" ", string.Empty);
            var matches = Regex.Matches(text, @"\([^\(\)]+\)");

            foreach (var item in matches) {
                var sourceString = item.ToString();
                var itemMatches = Regex.Matches(sourceString, @"\[[^\[\]]+\]");
                // Groups with fewer than two bracketed values are dropped, and any value after the
                // first overwrites the time, so the last one wins. For example, "([Hi][0.5])"
                // gives word "Hi" and time 0.5, while a non-numeric time makes Convert.ToSingle
                // throw.
                if (itemMatches.Count >= 2) {
                    var token = new Token();
                    var index = 0;
                    foreach (var i in itemMatches) {
                        var value = i.ToString();
                        value = value.TrimStart('[');
                        value = value.TrimEnd(']');
                        if (index == 0) {
                            token.word = value;
                        } else {
                            token.time = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        ++index;
                    }
                    tokens.Add(token);
                }
            }
        }

        public string GenerateText(float time)
        {
            if (tokens.Count == 0) {
                return string.Empty;
            }

            string result = string.Format("<color={0}>", ColorToHex(m_HighlightColor));

            int i = 0;
            for (; i < tokens.Count; ++i) {
                if (tokens[i].time <= time + Mathf.Epsilon) {
                    result = string.Format("{0}{1} ", result, tokens[i].word);
                } else {
                    break;
                }
            }

            result += "</color>";

            for (; i < tokens.Count; ++i) {
                result = string.Format("{0}{1} ", result, tokens[i].word);
            }

            return result;
        }

        /// <summary>
        /// Each channel is scaled from 0..1 to 0..255 and printed as two hex digits, so opaque pure
        /// red becomes "#FF0000FF".
        /// </summary>
        public static string ColorToHex(Color color)
        {
            int r = Mathf.RoundToInt(color.r * 255);
            int g = Mathf.RoundToInt(color.g * 255);
            int b = Mathf.RoundToInt(color.b * 255);
            int a = Mathf.RoundToInt(color.a * 255);

            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);
        }

        public class Token
        {
            public string word;
            public float time;
        }
    }
}
