// Stand-in for NGUI's ByteReader: reads a text asset as CSV rows (quoted fields, doubled quotes,
// line breaks inside quotes), as the game's Localization loads its CSV.
using System.Text;
using UnityEngine;

public class ByteReader
{
	readonly string mText;
	int mOffset;

	public ByteReader(TextAsset asset)
	{
		// A null asset reads as empty here, whereas NGUI's ByteReader throws.
		mText = asset != null && asset.text != null ? asset.text : string.Empty;
		SkipBom();
	}

	void SkipBom()
	{
		if (mText.Length > 0 && mText[0] == '\uFEFF')
		{
			mOffset = 1;
		}
	}

	public bool canRead
	{
		get { return mOffset < mText.Length; }
	}

	/// <summary>The fields of the next CSV row, or null at the end.</summary>
	public StringList ReadCSV()
	{
		while (canRead && (mText[mOffset] == '\n' || mText[mOffset] == '\r'))
		{
			++mOffset;
		}
		if (!canRead)
		{
			return null;
		}
		StringList fields = new StringList();
		StringBuilder field = new StringBuilder();
		bool insideQuotes = false;
		while (mOffset < mText.Length)
		{
			char ch = mText[mOffset++];
			if (insideQuotes)
			{
				if (ch == '"')
				{
					if (mOffset < mText.Length && mText[mOffset] == '"')
					{
						field.Append('"');
						++mOffset;
					}
					else
					{
						insideQuotes = false;
					}
				}
				else
				{
					field.Append(ch);
				}
			}
			else if (ch == '"')
			{
				insideQuotes = true;
			}
			else if (ch == ',')
			{
				fields.Add(field.ToString());
				field.Length = 0;
			}
			else if (ch == '\n')
			{
				break;
			}
			else if (ch != '\r')
			{
				field.Append(ch);
			}
		}
		fields.Add(field.ToString());
		return fields;
	}
}
