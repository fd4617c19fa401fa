// Stand-in for Managed Direct3D (namespace Microsoft.DirectX.Direct3D): it draws no geometry. It keeps
// the states it is given; clears and copies change real pixels, and Present shows the back buffer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Default }
    public enum CreateFlags { None }
    public enum Format { Unknown, R5G6B5, X8R8G8B8 }
    public enum DepthFormat { D16 }
    public enum SwapEffect { Discard }
    public enum PresentInterval { Immediate }
    public enum MultiSampleType { None }
    public enum Pool { Default }
    public enum Usage { WriteOnly, RenderTarget }
    public enum LockFlags { None, ReadOnly }
    public enum Cull { None, CounterClockwise }
    public enum TextureOperation { Disable, SelectArg1, Modulate, BlendTextureAlpha }
    public enum TextureArgument { Diffuse, TextureColor }
    public enum PrimitiveType { TriangleStrip }
    public enum TransformType { World }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum LightType { Point }
    public enum Blend { Zero, One, SourceAlpha, InvSourceAlpha, DestinationColor, InvDestinationColor }
    public enum ShadeMode { Gouraud }
    public enum Compare { Less, Greater }
    [Flags] public enum ColorWriteEnable { Red = 1, Green = 2, Blue = 4, Alpha = 8 }
    public enum Filter { None }
    public enum BackBufferType { Mono }
    public enum MeshFlags { Managed }
    [Flags] public enum VertexFormats { Position = 2, Texture1 = 0x100 }

    public struct Viewport { public int X, Y, Width, Height; public float MinZ, MaxZ; }
    public struct DisplayMode { public int Width, Height; }
    public struct SurfaceDescription { public Format Format; }
    public struct Material { public Color Ambient, Diffuse; }
    public struct ExtendedMaterial { public Material Material3D; public string TextureFilename; }

    public class PresentParameters
    {
        public bool Windowed, EnableAutoDepthStencil;
        public int BackBufferCount, BackBufferWidth, BackBufferHeight;
        public Format BackBufferFormat;
        public SwapEffect SwapEffect;
        public PresentInterval FullScreenPresentationInterval;
        public MultiSampleType MultiSample;
        public DepthFormat AutoDepthStencilFormat;
    }

    public class AdapterInformation
    {
        public DisplayMode CurrentDisplayMode
        {
            get { Rectangle s = Screen.PrimaryScreen.Bounds; return new DisplayMode { Width = s.Width, Height = s.Height }; }
        }
    }

    public static class Manager
    {
        public static readonly AdapterInformation[] Adapters = { new AdapterInformation() };
    }

    public static class Geometry
    {
        public static float DegreeToRadian(float degree) { return (float)(degree * Math.PI / 180); }
    }

    public class RenderStates
    {
        public Cull CullMode;
        public bool Lighting, ZBufferEnable, ZBufferWriteEnable, AlphaBlendEnable, SpecularEnable;
        public Blend SourceBlend, DestinationBlend;
        public Color Ambient;
        public ShadeMode ShadeMode;
        public Compare ZBufferFunction;
        public ColorWriteEnable ColorWriteEnable;
    }

    public class TextureState
    {
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument1, ColorArgument2;
    }

    public class Light
    {
        public bool Enabled;
        public Vector3 Position;
        public Color Diffuse, Ambient, Specular;
        public float Range, Attenuation0, Attenuation1;
        public LightType Type;
        /// <summary>
        /// Update changes nothing in this stub; in Managed Direct3D it commits the light's fields
        /// to the device, and a light edited without calling it keeps its old settings.
        /// </summary>
        public void Update() { }
    }

    public class Transforms { public Matrix World, View, Projection; }

    public class Device
    {
        readonly Control window;
        internal readonly Surface BackBuffer;
        internal Surface Target;
        readonly Texture[] textures = new Texture[8];
        VertexBuffer streamSource;

        public Viewport Viewport { get; set; }
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public readonly RenderStates RenderState = new RenderStates();
        public readonly Transforms Transform = new Transforms();
        public readonly TextureState[] TextureState = Enumerable.Range(0, 8).Select(i => new TextureState()).ToArray();
        public readonly Light[] Lights = Enumerable.Range(0, 8).Select(i => new Light()).ToArray();

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags flags, PresentParameters p)
        {
            if (p.BackBufferWidth <= 0 || p.BackBufferHeight <= 0)
                throw new DirectXException("The back buffer is empty.");
            window = renderWindow;
            if (!p.Windowed)
            {
                Form form = renderWindow.FindForm();
                form.FormBorderStyle = FormBorderStyle.None;
                form.StartPosition = FormStartPosition.Manual;
                renderWindow.Bounds = Screen.PrimaryScreen.Bounds;
            }
            // Format.Unknown takes the display's format.
            BackBuffer = Target = new Surface(p.BackBufferWidth, p.BackBufferHeight,
                p.BackBufferFormat == Format.Unknown ? Format.R5G6B5 : p.BackBufferFormat);
            Viewport = new Viewport { Width = p.BackBufferWidth, Height = p.BackBufferHeight, MaxZ = 1 };
        }

        // Fills the viewport, clipped to the render target; there is no depth buffer to clear.
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            if ((flags & ClearFlags.Target) == 0)
                return;
            Rectangle area = Rectangle.Intersect(new Rectangle(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height),
                new Rectangle(Point.Empty, Target.Bits.Size));
            using (Graphics g = Graphics.FromImage(Target.Bits))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.FillRectangle(brush, area);
            }
        }

        public void BeginScene() { }
        public void EndScene() { }

        public void Present()
        {
            using (Graphics g = window.CreateGraphics())
                g.DrawImage(BackBuffer.Bits, window.ClientRectangle);
        }

        public void SetTexture(int stage, Texture texture) { textures[stage] = texture; }
        /// <summary>
        /// The stream number and offset are ignored here, while Managed Direct3D binds the buffer
        /// to that stream at that byte offset.
        /// </summary>
        public void SetStreamSource(int streamNumber, VertexBuffer buffer, int offset) { streamSource = buffer; }
        /// <summary>
        /// The type is ignored and World is always written, whereas Managed Direct3D sets the
        /// transform that the type names, such as View or Projection.
        /// </summary>
        public void SetTransform(TransformType state, Matrix matrix) { Transform.World = matrix; }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        /// <summary>
        /// Both arguments are ignored here; the result shares the back buffer's pixels, so drawing
        /// into it changes the back buffer.
        /// </summary>
        public Surface GetBackBuffer(int backBuffer, BackBufferType type) { return new Surface(BackBuffer.Bits, BackBuffer.Format); }
        public Surface CreateImageSurface(int width, int height, Format format) { return new Surface(width, height, format); }

        public void CopyRects(Surface source, Rectangle sourceRect, Surface destination, Point destinationPoint)
        {
            using (Graphics g = Graphics.FromImage(destination.Bits))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(source.Bits, new Rectangle(destinationPoint, sourceRect.Size), sourceRect, GraphicsUnit.Pixel);
            }
        }
    }

    // Its pixels; each surface handed out is a new reference to them, and Dispose drops that one.
    public class Surface : IDisposable
    {
        internal Bitmap Bits;
        internal readonly Format Format;

        internal Surface(int width, int height, Format format) : this(new Bitmap(width, height, PixelFormat.Format32bppArgb), format) { }
        internal Surface(Bitmap bits, Format format) { Bits = bits; Format = format; }

        public SurfaceDescription Description { get { return new SurfaceDescription { Format = Format }; } }

        // A copy of the rectangle's pixels in the surface's format.
        public GraphicsStream LockRectangle(Rectangle rect, LockFlags flags, out int pitch)
        {
            int size = Format == Format.R5G6B5 ? 2 : 4;
            // The pitch is exactly the width times the pixel size, and the stream holds a copy, so
            // writes to it never reach the surface; a real lock gives the surface's own memory,
            // whose pitch can be wider than a row.
            pitch = rect.Width * size;
            byte[] pixels = new byte[pitch * rect.Height];
            int[] row = new int[rect.Width];
            BitmapData data = Bits.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < rect.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, rect.Width);
                if (size == 4)
                    Buffer.BlockCopy(row, 0, pixels, y * pitch, pitch);
                else
                    for (int x = 0; x < rect.Width; x++)
                    {
                        int c = row[x], rgb565 = (c >> 8 & 0xF800) | (c >> 5 & 0x7E0) | (c >> 3 & 0x1F);
                        pixels[y * pitch + 2 * x] = (byte)rgb565;
                        pixels[y * pitch + 2 * x + 1] = (byte)(rgb565 >> 8);
                    }
            }
            Bits.UnlockBits(data);
            return new GraphicsStream(pixels, 0, pixels.Length);
        }

        public void UnlockRectangle() { }
        public void Dispose() { Bits = null; }
    }

    public class Texture
    {
        readonly Surface level0;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            level0 = new Surface(width, height, format);
        }

        internal Texture(Bitmap image) { level0 = new Surface(image, Format.X8R8G8B8); }

        /// <summary>
        /// Every level number gives level 0, and no other levels exist whatever numLevels was;
        /// Managed Direct3D returns the mipmap level asked for.
        /// </summary>
        public Surface GetSurfaceLevel(int level) { return new Surface(level0.Bits, level0.Format); }
        public void Dispose() { level0.Dispose(); }
    }

    public static class TextureLoader
    {
        public static Texture FromStream(Device device, Stream stream) { return new Texture(new Bitmap(stream)); }
    }

    public class RenderToSurface
    {
        readonly Device device;

        /// <summary>
        /// Width, height, format and depth settings are ignored here; the scene goes into whatever
        /// surface BeginScene is given.
        /// </summary>
        public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthFormat)
        {
            this.device = device;
        }

        public void BeginScene(Surface surface, Viewport viewport)
        {
            device.Target = surface;
            device.Viewport = viewport;
        }

        /// <summary>
        /// The filter is ignored, so no mipmap levels are generated as Managed Direct3D does;
        /// drawing simply returns to the back buffer.
        /// </summary>
        public void EndScene(Filter mipFilter) { device.Target = device.BackBuffer; }
        public void Dispose() { }
    }

    public class VertexBuffer
    {
        readonly byte[] data;

        public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            data = new byte[Marshal.SizeOf(vertexType) * numVerts];
        }

        // Size 0 locks all from the offset on.
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            return new GraphicsStream(data, offsetToLock, sizeToLock == 0 ? data.Length - offsetToLock : sizeToLock);
        }

        public void Unlock() { }
        public void Dispose() { }
    }

    public static class CustomVertex
    {
        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public float X, Y, Z, Tu, Tv;

            public PositionTextured(float x, float y, float z, float u, float v) { X = x; Y = y; Z = z; Tu = u; Tv = v; }
            public PositionTextured(Vector3 position, float u, float v) : this(position.X, position.Y, position.Z, u, v) { }
        }
    }

    // A mesh read from a DirectX .x text file: one material for each Material block, in file order.
    public class Mesh
    {
        Mesh() { }

        public static Mesh FromStream(Stream stream, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            List<string> tokens = Regex.Matches(new StreamReader(stream).ReadToEnd(), "\"[^\"]*\"|[\\w.+-]+|[{}<]")
                .Cast<Match>().Select(t => t.Value).ToList();
            List<ExtendedMaterial> found = new List<ExtendedMaterial>();
            for (int i = 0; i < tokens.Count - 2; i++)
            {
                int open = tokens[i + 1] == "{" ? i + 1 : i + 2;
                if (tokens[i] != "Material" || tokens[open] != "{" || (i > 0 && tokens[i - 1] == "template"))
                    continue;
                // faceColor is the block's first four numbers: red, green, blue, alpha.
                int[] c = tokens.Skip(open + 1).Take(4)
                    .Select(t => (int)(Math.Max(0, Math.Min(1, float.Parse(t, CultureInfo.InvariantCulture))) * 255)).ToArray();
                ExtendedMaterial m = new ExtendedMaterial();
                m.Material3D.Diffuse = Color.FromArgb(c[3], c[0], c[1], c[2]);
                for (int j = open + 1, depth = 1; depth > 0; j++)
                {
                    if (tokens[j] == "{") depth++;
                    else if (tokens[j] == "}") depth--;
                    else if (tokens[j] == "TextureFilename" && depth == 1) m.TextureFilename = tokens[j + 2].Trim('"');
                }
                found.Add(m);
            }
            materials = found.ToArray();
            return new Mesh();
        }

        public void DrawSubset(int attributeID) { }
        public void Dispose() { }
    }
}
