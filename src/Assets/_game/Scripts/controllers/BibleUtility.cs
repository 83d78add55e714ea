/*
 * Turns a Bible XML asset into one BibleBookInfo whose chapters hold verse-numbered text with HTML
 * tags removed.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

using Xml;


public static class BibleUtility
{
	/// <summary>
	/// Items are grouped by consecutive chapter value. The pending chapter is stored when the
	/// chapter changes and once more after the loop, and the null starting value keeps an empty
	/// entry from being added first. If the asset has no items, bbi is still null at the final add,
	/// and that call throws.
	/// </summary>
	public static BibleBookInfo ParseXMLAndBuildChapter( TextAsset link)
    {
        BibleBookInfo bbi = null;
        string bookName = null, chapterNum = null, chapterContent = null;

        foreach (XMLNode node in XMLNodeHandler.convert(link.text).GetNodesOfType("item"))
        {
            string gotBookName = node.GetTextNode("bookname");

            if (bookName != gotBookName)
            {
                bookName = gotBookName;
                bbi = new BibleBookInfo(bookName);
            }

            string gotChapNum = node.GetTextNode("chapter");

            if (chapterNum != gotChapNum)
            {
                if (!string.IsNullOrEmpty(chapterNum))
                    bbi.AddDictionaryEntry(chapterNum, chapterContent.Trim());

                chapterContent = string.Empty;
                chapterNum = gotChapNum;
            }

            string textContent = node.GetTextNode("text");
            string sanitisedText = StripHtmlTags(textContent);

            // A verse that lost any tag starts a new paragraph. For example, "<p>In the" (9
            // characters) becomes "In the" (6), so it is written as "\n\n1 In the". Other verses
            // get a single space before their number, and Trim later removes each chapter's
            // leading separator.
            bool addNewLine = textContent.Length != sanitisedText.Length;

            chapterContent += string.Format("{0}{1} {2}", addNewLine ? "\n\n" : " ", 
                node.GetTextNode("verse"), sanitisedText);
        }

        bbi.AddDictionaryEntry(chapterNum, chapterContent.Trim());

        return bbi;
	}

    private static string StripHtmlTags(string source)
    {
        return Regex.Replace(source, "<.*?>", string.Empty);
    }
}
