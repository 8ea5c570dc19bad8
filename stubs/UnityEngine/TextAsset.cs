/* Stand-in of the Unity engine: TextAsset and AsyncOperation. No asset is loaded: a placeholder text
 * asset has empty text, and one made from a string holds that text and its UTF-8 bytes. Nothing loads
 * in the background, so an AsyncOperation is only a value to return or yield. */
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		string content = "";

		public TextAsset()
		{
		}

		/// <summary>A text asset holding text; Unity has the same constructor.</summary>
		public TextAsset(string text)
		{
			content = text ?? "";
		}

		public string text { get { return content; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(content); } }
	}

	public class AsyncOperation : YieldInstruction
	{
	}
}
