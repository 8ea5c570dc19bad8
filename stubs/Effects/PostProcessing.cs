/* Stand-in of the Unity Post-processing Stack v1 (UnityEngine.PostProcessing): the behaviour, its
 * profile and the antialiasing model with its settings, holding the values set on them. Nothing is
 * drawn. */
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	/// <summary>An asset in Unity (a ScriptableObject); here a plain engine object.</summary>
	public class PostProcessingProfile : Object
	{
		public AntialiasingModel antialiasing = new AntialiasingModel();
	}

	[Serializable]
	public abstract class PostProcessingModel
	{
		public bool enabled { get; set; }
	}

	[Serializable]
	public class AntialiasingModel : PostProcessingModel
	{
		public enum Method
		{
			Fxaa,
			Taa
		}

		[Serializable]
		public struct Settings
		{
			public Method method;
		}

		public Settings settings { get; set; }
	}
}
