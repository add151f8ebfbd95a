// Stand-in for the Pdfium.Net SDK geometry and colour types (Patagames.Pdf: FS_RECTF, FS_POINTF,
// FS_PATHPOINTF, FS_COLOR, FS_MATRIX). PDF user space: points, origin bottom left, y up.
using System;
using Patagames.Pdf.Enums;

namespace Patagames.Pdf
{
	public struct FS_RECTF
	{
		public float left;
		public float top;
		public float right;
		public float bottom;

		public FS_RECTF(float left, float top, float right, float bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public FS_RECTF(double left, double top, double right, double bottom)
			: this((float)left, (float)top, (float)right, (float)bottom)
		{
		}

		public float Width => right - left;
		public float Height => top - bottom;
	}

	public struct FS_POINTF
	{
		public float X;
		public float Y;

		public FS_POINTF(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public struct FS_PATHPOINTF
	{
		public float X;
		public float Y;
		public PathPointFlags Flags;

		public FS_PATHPOINTF(float x, float y, PathPointFlags flags)
		{
			X = x;
			Y = y;
			Flags = flags;
		}
	}

	public struct FS_COLOR
	{
		public int A;
		public int R;
		public int G;
		public int B;

		internal FS_COLOR(int a, int r, int g, int b)
		{
			A = a;
			R = r;
			G = g;
			B = b;
		}

		public static FS_COLOR Black => new FS_COLOR(255, 0, 0, 0);
		public static FS_COLOR Transparent => new FS_COLOR(0, 255, 255, 255);
	}

	/// <summary>
	/// Maps (x, y) to (a*x + c*y + e, b*x + d*y + f), as a PDF "cm" matrix.
	/// </summary>
	public class FS_MATRIX
	{
		public float a = 1;
		public float b;
		public float c;
		public float d = 1;
		public float e;
		public float f;

		public FS_MATRIX()
		{
		}

		internal FS_MATRIX(float a, float b, float c, float d, float e, float f)
		{
			this.a = a;
			this.b = b;
			this.c = c;
			this.d = d;
			this.e = e;
			this.f = f;
		}

		/// <summary>
		/// Rotates counter-clockwise by the angle in radians: after this matrix, or before it when
		/// prepended.
		/// </summary>
		public void Rotate(float angle, bool prepended = false)
		{
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			var rotation = new FS_MATRIX(cos, sin, -sin, cos, 0, 0);
			var result = prepended ? Multiply(rotation, this) : Multiply(this, rotation);
			a = result.a; b = result.b; c = result.c; d = result.d; e = result.e; f = result.f;
		}

		/// <summary>
		/// The matrix that applies first, then second.
		/// </summary>
		internal static FS_MATRIX Multiply(FS_MATRIX first, FS_MATRIX second)
		{
			return new FS_MATRIX(
				first.a * second.a + first.b * second.c,
				first.a * second.b + first.b * second.d,
				first.c * second.a + first.d * second.c,
				first.c * second.b + first.d * second.d,
				first.e * second.a + first.f * second.c + second.e,
				first.e * second.b + first.f * second.d + second.f);
		}

		internal FS_MATRIX Copy() => new FS_MATRIX(a, b, c, d, e, f);
	}
}
