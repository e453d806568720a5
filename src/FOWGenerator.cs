/*
 * Builds a fog-of-war mask on the CPU and publishes it to shaders as a global texture. Components
 * register revealers through the static CreateRevealer and DeleteRevealer calls. Those calls only
 * queue changes, and UpdateBuffer merges them later. A small state machine in Update throttles the
 * work. When the interval has passed and a flush is requested, it rebuilds the red channel of the
 * pixel buffer from every active revealer, applies optional box blurs, and on the next frame
 * uploads the buffer to the texture. Revealer stencils are computed once and cached until
 * something clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class FOWGenerator : MonoBehaviour
{
	/// <summary>
	/// Describes one circular reveal area. pos is in world units measured from the fog's lower
	/// corner, and inner and outer are radii in world units.
	/// </summary>
	public class Revealer
	{
		public Vector3 pos = Vector3.zero;

		private bool mActive;

		public float inner;

		public float outer;

		/// <summary>
		/// A square row-major stencil of cachedSize by cachedSize cells, with its lower-left pixel
		/// at cachedX, cachedY. Null means Cache will rebuild it on the next Add.
		/// </summary>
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
					// Only a real change of activity marks the shared buffer dirty, so setting the
					// same value repeatedly costs nothing.
					mRefresh = true;
				}
				mActive = value;
			}
		}
	}

	/// <summary>
	/// Idle waits for the timer and a flush request. NeedUpdate rebuilds the buffer. UpdateTexture
	/// uploads it on the following frame.
	/// </summary>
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

	/// <summary>
	/// World span in units that the texture covers. With textureSize 128 this gives 128/9512, about
	/// 0.0135 pixels per unit.
	/// </summary>
	public int worldSize = 9512;

	public int textureSize = 128;

	public float updateFrequency = 0.1f;

	public float textureBlendTime = 0.5f;

	public int blurIterations;

	/// <summary>
	/// Shared by every instance. New revealers wait in mPending and removals wait in mRemove until
	/// UpdateBuffer applies both to mStatic.
	/// </summary>
	private static List<Revealer> mStatic = new List<Revealer>();

	private static List<Revealer> mPending = new List<Revealer>();

	private static List<Revealer> mRemove = new List<Revealer>();

	private static bool mRefresh = false;

	private static float mPercentBlend = 0f;

	private static bool mNeedFlush = false;

	/// <summary>
	/// The new revealer starts inactive and is only queued. It joins mStatic at the next
	/// UpdateBuffer and draws nothing until activated.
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
	/// The removal is only queued; mStatic keeps the revealer until the next UpdateBuffer.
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
		// Shifts the origin to the lower corner, because the fog area is centred on this
		// transform.
		mOrigin.x -= (float)worldSize * 0.5f;
		mOrigin.z -= (float)worldSize * 0.5f;
		int num = textureSize * textureSize;
		mBuffer1 = new Color32[num];
		mBuffer2 = new Color32[num];
		// Both buffers must be allocated before UpdateBuffer and CreateTexture run, since both
		// read mBuffer1.
		UpdateBuffer();
		CreateTexture();
		mNextUpdate = Time.time + updateFrequency;
	}

	private void Update()
	{
		switch (mState)
		{
		case State.Idle:
		{
			float time = Time.time;
			// Both a passed interval and a pending flush request are needed, so with
			// updateFrequency 0.1 the buffer is rebuilt at most about ten times a second.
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
			// Stays at the old texture if nothing changed, which avoids an upload.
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

	private bool UpdateBuffer()
	{
		// Pending additions and removals are applied first, and each one forces a redraw even if
		// no revealer toggled.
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
		int pixelCount = mBuffer1.Length;
		// Only the red channel is reset to zero, which means fully hidden; the other channels are
		// left as they were.
		for (int i = 0; i < pixelCount; i++)
		{
			mBuffer1[i].r = 0;
		}
		float pixelsPerUnit = (float)textureSize / (float)worldSize;
		int revealerIndex = 0;
		int revealerCount = mStatic.Count;
		while (revealerIndex < revealerCount)
		{
			Revealer revealer = mStatic[revealerIndex];
			if (revealer.isActive)
			{
				Add(revealer, pixelsPerUnit);
			}
			revealerIndex++;
		}
		// Each pass blurs mBuffer1 into mBuffer2 and swaps them, so the result always ends in
		// mBuffer1.
		for (int j = 0; j < blurIterations; j++)
		{
			Blur();
		}
		return true;
	}

	/// <summary>
	/// Stamps the cached stencil into mBuffer1, skipping rows and columns outside the texture.
	/// Stencil cells that are set write opaque white; cells that are clear leave the pixel
	/// unchanged.
	/// </summary>
	private void Add(Revealer rev, float scale)
	{
		if (rev.cachedBuffer == null)
		{
			Cache(rev, scale);
		}
		Color32 item = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		int cachedY = rev.cachedY;
		int endY = rev.cachedY + rev.cachedSize;
		while (cachedY < endY)
		{
			// The stencil can extend past any edge, so each row and column is clipped against 0 to
			// textureSize minus 1.
			if (cachedY > -1 && cachedY < textureSize)
			{
				int bufferRow = cachedY * textureSize;
				int stencilRow = (cachedY - rev.cachedY) * rev.cachedSize;
				int cachedX = rev.cachedX;
				int endX = rev.cachedX + rev.cachedSize;
				while (cachedX < endX)
				{
					if (cachedX > -1 && cachedX < textureSize)
					{
						int stencilIndex = cachedX - rev.cachedX + stencilRow;
						if (rev.cachedBuffer[stencilIndex])
						{
							mBuffer1[cachedX + bufferRow] = item;
						}
					}
					cachedX++;
				}
			}
			cachedY++;
		}
	}

	/// <summary>
	/// Converts the revealer to pixel space with scale in pixels per world unit, then fills its
	/// stencil. At that scale a 300-unit outer radius spans about 4 pixels on each side of the
	/// centre.
	/// </summary>
	private void Cache(Revealer rev, float scale)
	{
		Vector3 pos = rev.pos;
		int minX = Mathf.FloorToInt((pos.x - rev.outer) * scale);
		int minY = Mathf.FloorToInt((pos.z - rev.outer) * scale);
		int maxX = Mathf.FloorToInt((pos.x + rev.outer) * scale);
		int maxY = Mathf.FloorToInt((pos.z + rev.outer) * scale);
		int centerX = Mathf.FloorToInt(pos.x * scale);
		int centerY = Mathf.FloorToInt(pos.z * scale);
		centerX = Mathf.Clamp(centerX, 0, textureSize - 1);
		centerY = Mathf.Clamp(centerY, 0, textureSize - 1);
		// The square's side is taken from the X extent alone, and the Y loop is also capped at
		// minY plus size so it stays inside the array.
		int size = Mathf.FloorToInt(maxX - minX);
		rev.cachedBuffer = new bool[size * size];
		rev.cachedSize = size;
		rev.cachedX = minX;
		rev.cachedY = minY;
		int cellCount = size * size;
		for (int i = 0; i < cellCount; i++)
		{
			rev.cachedBuffer[i] = false;
		}
		// Squared radii in pixels, floored. Any radius below 1 pixel therefore becomes 0, and only
		// the centre cell can pass the inner test.
		int innerSqr = Mathf.FloorToInt(rev.inner * rev.inner * scale * scale);
		int outerSqr = Mathf.FloorToInt(rev.outer * rev.outer * scale * scale);
		for (int j = minY; j < maxY && j < minY + size; j++)
		{
			if (j <= -1 || j >= textureSize)
			{
				continue;
			}
			for (int k = minX; k < maxX; k++)
			{
				if (k <= -1 || k >= textureSize)
				{
					continue;
				}
				int dx = k - centerX;
				int dy = j - centerY;
				int distSqr = dx * dx + dy * dy;
				// Cells strictly inside the inner radius, and the centre cell itself, are always
				// revealed.
				if (distSqr < innerSqr || (centerX == k && centerY == j))
				{
					rev.cachedBuffer[k - minX + (j - minY) * size] = true;
					continue;
				}
				if (distSqr >= outerSqr)
				{
					continue;
				}
				// For a cell between the two radii, a point at the inner radius in that cell's
				// direction is projected. The cell is revealed only if that point lies inside the
				// texture.
				Vector2 vector = new Vector2(dx, dy);
				vector.Normalize();
				vector *= rev.inner;
				int innerX = centerX + Mathf.FloorToInt(vector.x);
				int innerY = centerY + Mathf.FloorToInt(vector.y);
				if (innerX > -1 && innerX < textureSize && innerY > -1 && innerY < textureSize)
				{
					rev.cachedBuffer[k - minX + (j - minY) * size] = true;
				}
			}
		}
	}

	/// <summary>
	/// A 3x3 box average of the red channel, with neighbours clamped at the borders. A lone 255
	/// pixel among zeros becomes 255/9 = 28, both on itself and on its eight neighbours.
	/// </summary>
	private void Blur()
	{
		for (int i = 0; i < textureSize; i++)
		{
			int row = i * textureSize;
			int prevRow = i - 1;
			if (prevRow < 0)
			{
				prevRow = 0;
			}
			int nextRow = i + 1;
			if (nextRow == textureSize)
			{
				nextRow = i;
			}
			prevRow *= textureSize;
			nextRow *= textureSize;
			for (int j = 0; j < textureSize; j++)
			{
				int prevX = j - 1;
				if (prevX < 0)
				{
					prevX = 0;
				}
				int nextX = j + 1;
				if (nextX == textureSize)
				{
					nextX = j;
				}
				int index = j + row;
				int sum = mBuffer1[index].r;
				sum += (int)mBuffer1[prevX + row].r;
				sum += (int)mBuffer1[nextX + row].r;
				sum += (int)mBuffer1[j + prevRow].r;
				sum += (int)mBuffer1[j + nextRow].r;
				sum += (int)mBuffer1[prevX + prevRow].r;
				sum += (int)mBuffer1[nextX + prevRow].r;
				sum += (int)mBuffer1[prevX + nextRow].r;
				sum += (int)mBuffer1[nextX + nextRow].r;
				// Copies the existing mBuffer2 pixel so that only its red channel is overwritten.
				Color32 color = mBuffer2[index];
				color.r = (byte)(sum / 9);
				mBuffer2[index] = color;
			}
		}
		Color32[] array = mBuffer1;
		mBuffer1 = mBuffer2;
		mBuffer2 = array;
	}

	/// <summary>
	/// Rebuilds the texture when none exists or the screen height changed; otherwise it uploads the
	/// buffer only in the UpdateTexture state. Either path returns the state to Idle.
	/// </summary>
	private void CreateTexture()
	{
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
		// The global texture and parameters are set again on every call, whether or not the pixels
		// changed.
		Shader.SetGlobalTexture("_FogTex0", mTexture0);
		float num = 1f / (float)worldSize;
		Transform transform = base.transform;
		float s = transform.position.x - (float)worldSize * 0.5f;
		float s2 = transform.position.z - (float)worldSize * 0.5f;
		// Offset that maps world X and Z to texture UV through pos times one over worldSize plus
		// the offset. A generator at x 0 gives 4756/9512 = 0.5.
		Vector4 value = new Vector4((0f - s) * num, (0f - s2) * num, 0f, 0f);
		Shader.SetGlobalVector("FOWParams", value);
	}

	/// <summary>
	/// Requests a rebuild at the next interval without marking anything dirty, so UpdateBuffer
	/// still returns false unless a revealer changed or was added or removed.
	/// </summary>
	public static void ForceUpdate()
	{
		mNeedFlush = true;
		mPercentBlend = 0f;
	}
}
