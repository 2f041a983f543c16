/*
 * Spaces out the letters of a UI Text, or of a TextMesh when there is no Text, by wrapping
 * rich-text size tags around each non-space character, and redoes this whenever the shown text
 * changes.
 */
using UnityEngine;

public class AddKerning : MonoBehaviour {

	public int bufferSize;

	UnityEngine.UI.Text kernedText;
	TextMesh kernedTextMesh;
	string lastUpdatedStr;

	// Use this for initialization
	void Awake () {
		kernedText = GetComponent<UnityEngine.UI.Text>();
		if (kernedText == null)
		{
			kernedTextMesh = GetComponent<TextMesh>();
		}

		UpdateText();
	}

	void LateUpdate()
	{
		// lastUpdatedStr holds the padded text that was written back, so only text set by other
		// code triggers a redo.
		if ((kernedTextMesh != null && kernedTextMesh.text != lastUpdatedStr) || 
			(kernedText != null && kernedText.text != lastUpdatedStr))
		{
			UpdateText();
		}
	}

	void UpdateText()
	{
		string textToChange = kernedText == null ? kernedTextMesh.text : kernedText.text;

		// The loop runs backward so that insertions don't shift indices it has yet to visit. Index
		// 0 is skipped, so "ab" becomes "a<size=N> </size><size=F>b</size>", where N is bufferSize
		// and F is the font size.
		for (int i = textToChange.Length - 1; i > 0; i--)
		{
			if (textToChange[i] != ' ')
			{
				textToChange = textToChange.Insert(i + 1, "</size>");
				textToChange = textToChange.Insert(i, "<size=" + bufferSize + "> </size><size=" + (kernedText == null ? kernedTextMesh.fontSize : kernedText.fontSize) + ">");
			}
		}

		if (kernedText == null)
		{
			kernedTextMesh.text = textToChange;
		}
		else
		{
			kernedText.text = textToChange;
		}

		lastUpdatedStr = textToChange;
	}
}
