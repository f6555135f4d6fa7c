// Stand-in for Managed DirectX 9 (namespace Microsoft.DirectX.Direct3D), which exists only for
// Windows: just the members that D3DWrapper calls. It draws with System.Drawing into a 32-bit ARGB
// back-buffer bitmap that Present shows in the window.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum Format { Unknown, R5G6B5 }
    public enum MultiSampleType { None }
    public enum SwapEffect { Copy }
    public enum PresentInterval { Default }
    public enum ClearFlags { Target }
    public enum SpriteFlags { AlphaBlend }
    public enum Usage { None }
    public enum Pool { Managed }
    public enum Filter { None }

    public class PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public int BackBufferCount;
        public MultiSampleType MultiSample;
        public int MultiSampleQuality;
        public SwapEffect SwapEffect;
        public Control DeviceWindow;
        public bool Windowed;
        public bool EnableAutoDepthStencil;
        public int FullScreenRefreshRateInHz;
        public PresentInterval PresentationInterval;
    }

    public class Device
    {
        private Bitmap m_BackBuffer;
        private Control m_Window;

        /// <summary>
        /// In this stub the adapter, device type and behaviour flags are ignored and no device is
        /// created: only the back-buffer size and the window from the parameters are used, unlike
        /// Direct3D, which creates a hardware device from them.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow,
            CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            this.Reset(presentationParameters);
        }

        /// <summary>
        /// What Clear, Sprite and Line have drawn since the last Reset.
        /// </summary>
        public Bitmap BackBuffer
        {
            get
            {
                return this.m_BackBuffer;
            }
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            this.Clear(flags, color, zdepth, stencil,
                new Rectangle[] { new Rectangle(Point.Empty, this.m_BackBuffer.Size) });
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil, Rectangle[] rects)
        {
            using (Graphics g = Graphics.FromImage(this.m_BackBuffer))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.FillRectangles(brush, rects);
            }
        }

        /// <summary>
        /// Does nothing in this stub, and drawing reaches the back buffer even outside a scene,
        /// unlike Direct3D, which expects drawing between BeginScene and EndScene.
        /// </summary>
        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void Present()
        {
            using (Graphics g = this.m_Window.CreateGraphics())
            {
                g.DrawImageUnscaled(this.m_BackBuffer, 0, 0);
            }
        }

        public void Reset(params PresentParameters[] presentationParameters)
        {
            if (this.m_BackBuffer != null)
            {
                this.m_BackBuffer.Dispose();
            }
            this.m_BackBuffer = new Bitmap(presentationParameters[0].BackBufferWidth,
                presentationParameters[0].BackBufferHeight, PixelFormat.Format32bppArgb);
            this.m_Window = presentationParameters[0].DeviceWindow;
        }
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Texture
    {
        internal Bitmap m_Bitmap;

        internal Texture(Bitmap bitmap)
        {
            this.m_Bitmap = bitmap;
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription description = new SurfaceDescription();
            description.Width = this.m_Bitmap.Width;
            description.Height = this.m_Bitmap.Height;
            return description;
        }

        public void Dispose()
        {
            this.m_Bitmap.Dispose();
        }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// A width or height of 0 takes the file's own; pixels equal to a non-zero colorKey become
        /// transparent black. The file is closed again before this returns.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height,
            int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter,
            int colorKey)
        {
            // mipLevels, usage, format, pool and both filters are ignored in this stub, whereas
            // Direct3DX builds the texture according to them.
            Bitmap bitmap;
            using (Image image = Image.FromFile(srcFile))
            {
                bitmap = new Bitmap(image, width == 0 ? image.Width : width,
                    height == 0 ? image.Height : height);
            }
            for (int y = 0; colorKey != 0 && y < bitmap.Height; ++y)
            {
                for (int x = 0; x < bitmap.Width; ++x)
                {
                    if (bitmap.GetPixel(x, y).ToArgb() == colorKey)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(0));
                    }
                }
            }
            return new Texture(bitmap);
        }
    }

    public class Sprite
    {
        private Device m_Device;

        public Sprite(Device device)
        {
            this.m_Device = device;
        }

        public Matrix Transform { get; set; } = Matrix.Identity;

        /// <summary>
        /// Begin and End do nothing in this stub and each Draw paints at once, unlike Direct3DX,
        /// whose sprite batches draws until End or Flush.
        /// </summary>
        public void Begin(SpriteFlags flags)
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Blends srcRectangle of the texture onto the back buffer, its top-left at position - center
        /// moved by Transform.
        /// </summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position,
            Color color)
        {
            // The color argument is ignored in this stub, whereas Direct3DX multiplies each texel
            // by it.
            System.Numerics.Vector3 topLeft = System.Numerics.Vector3.Transform(
                new System.Numerics.Vector3(position.X - center.X, position.Y - center.Y,
                    position.Z - center.Z), this.Transform.m_Value);
            using (Graphics g = Graphics.FromImage(this.m_Device.BackBuffer))
            {
                g.DrawImage(srcTexture.m_Bitmap, new RectangleF(topLeft.X, topLeft.Y,
                    srcRectangle.Width, srcRectangle.Height), srcRectangle, GraphicsUnit.Pixel);
            }
        }

        public void OnLostDevice()
        {
        }

        public void OnResetDevice()
        {
        }

        /// <summary>
        /// Holds nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Line
    {
        private Device m_Device;

        public Line(Device device)
        {
            this.m_Device = device;
        }

        public float Width { get; set; } = 1.0f;
        public bool Antialias { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Draws the polyline through the vertices, Width pixels wide, onto the back buffer.
        /// </summary>
        public void Draw(Vector2[] vertexList, Color color)
        {
            PointF[] points = new PointF[vertexList.Length];
            for (int i = 0; i < vertexList.Length; ++i)
            {
                points[i] = new PointF(vertexList[i].X, vertexList[i].Y);
            }
            using (Graphics g = Graphics.FromImage(this.m_Device.BackBuffer))
            using (Pen pen = new Pen(color, this.Width))
            {
                g.SmoothingMode = this.Antialias ? SmoothingMode.AntiAlias : SmoothingMode.None;
                g.DrawLines(pen, points);
            }
        }

        public void OnLostDevice()
        {
        }

        public void OnResetDevice()
        {
        }

        /// <summary>
        /// Holds nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
