// Stand-in for the Unity sample assets' image-effect base (UnitySampleAssets.ImageEffects.
// PostEffectsBase) and VignetteAndChromaticAberration. The support check asks the engine's
// SystemInfo, as the original does; where image effects are unsupported (the engine stand-in draws
// nothing), the effect turns itself off. Nothing is drawn.
using UnityEngine;

namespace UnitySampleAssets.ImageEffects
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		/// <summary>
		/// The material for the shader (m2Create again when it already uses it), or null when the
		/// shader is missing or unsupported.
		/// </summary>
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (!s)
			{
				Debug.Log("Missing shader in " + ToString());
				enabled = false;
				return null;
			}
			if (s.isSupported && m2Create && m2Create.shader == s)
			{
				return m2Create;
			}
			if (!s.isSupported)
			{
				NotSupported();
				Debug.Log("The shader " + s.ToString() + " on effect " + ToString() + " is not supported on this platform!");
				return null;
			}
			m2Create = new Material(s);
			m2Create.hideFlags = HideFlags.DontSave;
			return m2Create;
		}

		protected void Start()
		{
			CheckResources();
		}

		public virtual bool CheckResources()
		{
			Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
			return isSupported;
		}

		protected bool CheckSupport(bool needDepth)
		{
			isSupported = true;
			if (!SystemInfo.supportsImageEffects || !SystemInfo.supportsRenderTextures)
			{
				NotSupported();
				return false;
			}
			if (needDepth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
			{
				NotSupported();
				return false;
			}
			return true;
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}

		protected void NotSupported()
		{
			enabled = false;
			isSupported = false;
		}
	}

	public class VignetteAndChromaticAberration : PostEffectsBase
	{
		public enum AberrationMode
		{
			Simple = 0,
		}

		public AberrationMode mode = AberrationMode.Simple;
		/// <summary>Strength of the vignette darkening.</summary>
		public float intensity = 0.375f;
		/// <summary>Strength of the colour fringe.</summary>
		public float chromaticAberration = 0.2f;
		/// <summary>Blur toward the edges.</summary>
		public float blur = 0.0f;

		public override bool CheckResources()
		{
			CheckSupport(false);
			if (!isSupported)
			{
				ReportAutoDisable();
			}
			return isSupported;
		}
	}
}
