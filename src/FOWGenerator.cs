using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a textureSize-square fog texture over worldSize world units, centred on this transform.
/// Only the red channel carries visibility.
/// </summary>
public class FOWGenerator : MonoBehaviour
{
	public class Revealer
	{
		public Vector3 pos = Vector3.zero;

		private bool mActive;

		public float inner;

		public float outer;

		public bool[] cachedBuffer;

		public int cachedSize;

		public int cachedX;

		public int cachedY;

		public bool isActive
		{
			get
			{
				return mActive;
			}
			set
			{
				if (mActive != value)
				{
					// Toggling any revealer forces a full rebuild on the next buffer update.
					mRefresh = true;
				}
				mActive = value;
			}
		}
	}

	public enum State
	{
		Idle,
		NeedUpdate,
		UpdateTexture
	}

	public static FOWGenerator instance;

	protected Transform mTrans;

	protected Vector3 mOrigin = Vector3.zero;

	protected Color32[] mBuffer1;

	protected Color32[] mBuffer2;

	public Texture2D mTexture0;

	protected float mNextUpdate;

	protected int mScreenHeight;

	protected State mState;

	public int worldSize = 9512;

	public int textureSize = 128;

	public float updateFrequency = 0.1f;

	public float textureBlendTime = 0.5f;

	public int blurIterations;

	private static List<Revealer> mStatic = new List<Revealer>();

	private static List<Revealer> mPending = new List<Revealer>();

	private static List<Revealer> mRemove = new List<Revealer>();

	private static bool mRefresh = false;

	private static float mPercentBlend = 0f;

	private static bool mNeedFlush = false;

	/// <summary>
	/// New revealers are queued and merged into the active list on the next UpdateBuffer.
	/// </summary>
	public static Revealer CreateRevealer()
	{
		Revealer revealer = new Revealer();
		revealer.isActive = false;
		mPending.Add(revealer);
		mNeedFlush = true;
		mPercentBlend = 0f;
		return revealer;
	}

	/// <summary>
	/// Removal is deferred the same way, so the revealer still counts until the next buffer update.
	/// </summary>
	public static void DeleteRevealer(Revealer rev)
	{
		mRemove.Add(rev);
	}

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		mTrans = base.transform;
		mOrigin = mTrans.position;
		// mOrigin is the world-space corner of the fog area. With worldSize 9512 it sits 4756
		// units below the centre on x and z.
		mOrigin.x -= (float)worldSize * 0.5f;
		mOrigin.z -= (float)worldSize * 0.5f;
		int num = textureSize * textureSize;
		mBuffer1 = new Color32[num];
		mBuffer2 = new Color32[num];
		UpdateBuffer();
		CreateTexture();
		mNextUpdate = Time.time + updateFrequency;
	}

	/// <summary>
	/// Idle waits for updateFrequency and a flush request, NeedUpdate rebuilds the buffer, and
	/// UpdateTexture uploads it. Each phase takes its own frame.
	/// </summary>
	private void Update()
	{
		switch (mState)
		{
		case State.Idle:
		{
			float time = Time.time;
			// Nothing here clears mNeedFlush, so once set, an update is considered every
			// updateFrequency seconds.
			if (mNextUpdate < time && mNeedFlush)
			{
				mNextUpdate = time + updateFrequency;
				mState = State.NeedUpdate;
			}
			break;
		}
		case State.NeedUpdate:
		{
			mPercentBlend += Time.deltaTime;
			if (UpdateBuffer())
			{
				mState = State.UpdateTexture;
			}
			else
			{
				mState = State.Idle;
			}
			break;
		}
		default:
			CreateTexture();
			break;
		}
	}

	[ContextMenu("Refresh")]
	private void RefreshAll()
	{
		mRefresh = true;
		mNextUpdate = 0f;
		mNeedFlush = true;
	}

	/// <summary>
	/// Returns false when no revealer was added, removed or toggled, leaving buffer and texture
	/// unchanged.
	/// </summary>
	private bool UpdateBuffer()
	{
		while (mPending.Count > 0)
		{
			int index = mPending.Count - 1;
			mStatic.Add(mPending[index]);
			mPending.RemoveAt(index);
			mRefresh = true;
		}
		while (mRemove.Count > 0)
		{
			int index2 = mRemove.Count - 1;
			mStatic.Remove(mRemove[index2]);
			mRemove.RemoveAt(index2);
			mRefresh = true;
		}
		if (!mRefresh)
		{
			return false;
		}
		mRefresh = false;
		int num = mBuffer1.Length;
		for (int i = 0; i < num; i++)
		{
			// Only red is reset; the other channels keep what Add or Blur last wrote.
			mBuffer1[i].r = 0;
		}
		// Pixels per world unit: 128 / 9512 is about 0.0135, so one pixel spans roughly 74 units.
		float num2 = (float)textureSize / (float)worldSize;
		int num3 = 0;
		int num4 = mStatic.Count;
		while (num3 < num4)
		{
			Revealer revealer = mStatic[num3];
			if (revealer.isActive)
			{
				Add(revealer, num2);
			}
			num3++;
		}
		for (int j = 0; j < blurIterations; j++)
		{
			Blur();
		}
		return true;
	}

	private void Add(Revealer rev, float scale)
	{
		// The stencil is computed once and reused. Set cachedBuffer to null to recompute it after
		// pos or the radii change.
		if (rev.cachedBuffer == null)
		{
			Cache(rev, scale);
		}
		Color32 item = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		int cachedY = rev.cachedY;
		int num = rev.cachedY + rev.cachedSize;
		while (cachedY < num)
		{
			// Rows and columns outside the texture are skipped, so a revealer at the edge draws
			// only partly.
			if (cachedY > -1 && cachedY < textureSize)
			{
				int num2 = cachedY * textureSize;
				int num3 = (cachedY - rev.cachedY) * rev.cachedSize;
				int cachedX = rev.cachedX;
				int num4 = rev.cachedX + rev.cachedSize;
				while (cachedX < num4)
				{
					if (cachedX > -1 && cachedX < textureSize)
					{
						int num5 = cachedX - rev.cachedX + num3;
						if (rev.cachedBuffer[num5])
						{
							mBuffer1[cachedX + num2] = item;
						}
					}
					cachedX++;
				}
			}
			cachedY++;
		}
	}

	/// <summary>
	/// Builds a square boolean stencil in texture pixels with its corner at (cachedX, cachedY) and
	/// its side taken from the outer radius.
	/// </summary>
	private void Cache(Revealer rev, float scale)
	{
		Vector3 pos = rev.pos;
		int num = Mathf.FloorToInt((pos.x - rev.outer) * scale);
		int num2 = Mathf.FloorToInt((pos.z - rev.outer) * scale);
		int num3 = Mathf.FloorToInt((pos.x + rev.outer) * scale);
		int num4 = Mathf.FloorToInt((pos.z + rev.outer) * scale);
		int num5 = Mathf.FloorToInt(pos.x * scale);
		int num6 = Mathf.FloorToInt(pos.z * scale);
		num5 = Mathf.Clamp(num5, 0, textureSize - 1);
		num6 = Mathf.Clamp(num6, 0, textureSize - 1);
		// Side is the floored outer diameter in pixels; outer 300 at scale 0.0135 gives about 8.
		int num7 = Mathf.FloorToInt(num3 - num);
		rev.cachedBuffer = new bool[num7 * num7];
		rev.cachedSize = num7;
		rev.cachedX = num;
		rev.cachedY = num2;
		int num8 = num7 * num7;
		for (int i = 0; i < num8; i++)
		{
			rev.cachedBuffer[i] = false;
		}
		// Squared radii in pixels, compared with squared pixel offsets.
		int num9 = Mathf.FloorToInt(rev.inner * rev.inner * scale * scale);
		int num10 = Mathf.FloorToInt(rev.outer * rev.outer * scale * scale);
		for (int j = num2; j < num4 && j < num2 + num7; j++)
		{
			if (j <= -1 || j >= textureSize)
			{
				continue;
			}
			for (int k = num; k < num3; k++)
			{
				if (k <= -1 || k >= textureSize)
				{
					continue;
				}
				int num11 = k - num5;
				int num12 = j - num6;
				int num13 = num11 * num11 + num12 * num12;
				// The centre pixel is always marked, even when the inner radius is under one
				// pixel.
				if (num13 < num9 || (num5 == k && num6 == j))
				{
					rev.cachedBuffer[k - num + (j - num2) * num7] = true;
					continue;
				}
				if (num13 >= num10)
				{
					continue;
				}
				// In the outer ring a pixel is set only if the point inner units from the centre
				// toward it lies inside the texture.
				Vector2 vector = new Vector2(num11, num12);
				vector.Normalize();
				vector *= rev.inner;
				int num14 = num5 + Mathf.FloorToInt(vector.x);
				int num15 = num6 + Mathf.FloorToInt(vector.y);
				if (num14 > -1 && num14 < textureSize && num15 > -1 && num15 < textureSize)
				{
					rev.cachedBuffer[k - num + (j - num2) * num7] = true;
				}
			}
		}
	}

	/// <summary>
	/// 3x3 box blur of red with clamped edges. The result goes to mBuffer2, then the buffers swap
	/// so mBuffer1 holds it.
	/// </summary>
	private void Blur()
	{
		for (int i = 0; i < textureSize; i++)
		{
			int num = i * textureSize;
			int num2 = i - 1;
			if (num2 < 0)
			{
				num2 = 0;
			}
			int num3 = i + 1;
			if (num3 == textureSize)
			{
				num3 = i;
			}
			num2 *= textureSize;
			num3 *= textureSize;
			for (int j = 0; j < textureSize; j++)
			{
				int num4 = j - 1;
				if (num4 < 0)
				{
					num4 = 0;
				}
				int num5 = j + 1;
				if (num5 == textureSize)
				{
					num5 = j;
				}
				int num6 = j + num;
				int num7 = mBuffer1[num6].r;
				num7 += (int)mBuffer1[num4 + num].r;
				num7 += (int)mBuffer1[num5 + num].r;
				num7 += (int)mBuffer1[j + num2].r;
				num7 += (int)mBuffer1[j + num3].r;
				num7 += (int)mBuffer1[num4 + num2].r;
				num7 += (int)mBuffer1[num5 + num2].r;
				num7 += (int)mBuffer1[num4 + num3].r;
				num7 += (int)mBuffer1[num5 + num3].r;
				Color32 color = mBuffer2[num6];
				// Nine samples of at most 255 sum to at most 2295, so dividing by 9 fits a byte.
				color.r = (byte)(num7 / 9);
				mBuffer2[num6] = color;
			}
		}
		Color32[] array = mBuffer1;
		mBuffer1 = mBuffer2;
		mBuffer2 = array;
	}

	private void CreateTexture()
	{
		// A new texture is made when screen height changes. This path also uploads the buffer and
		// returns to Idle.
		if (mScreenHeight != Screen.height || mTexture0 == null)
		{
			mScreenHeight = Screen.height;
			if (mTexture0 != null)
			{
				Object.Destroy(mTexture0);
			}
			mTexture0 = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
			mTexture0.wrapMode = TextureWrapMode.Clamp;
			mTexture0.SetPixels32(mBuffer1);
			mTexture0.Apply();
			mState = State.Idle;
		}
		else if (mState == State.UpdateTexture)
		{
			mTexture0.SetPixels32(mBuffer1);
			mTexture0.Apply();
			mState = State.Idle;
		}
		Shader.SetGlobalTexture("_FogTex0", mTexture0);
		float num = 1f / (float)worldSize;
		Transform transform = base.transform;
		float s = transform.position.x - (float)worldSize * 0.5f;
		float s2 = transform.position.z - (float)worldSize * 0.5f;
		// Offset shaders add after scaling world x and z by 1 / worldSize, so the fog corner maps
		// to UV 0.
		Vector4 value = new Vector4((0f - s) * num, (0f - s2) * num, 0f, 0f);
		Shader.SetGlobalVector("FOWParams", value);
	}

	public static void ForceUpdate()
	{
		mNeedFlush = true;
		mPercentBlend = 0f;
	}
}
