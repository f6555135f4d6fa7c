/*
 * Wraps one Direct3D device for windowed 2D drawing into a WinForms control, together with the
 * sprite and line helpers built on that device. Init creates the device once and rebuilds the
 * helpers on it. Resize resets the device to the control's new size, releasing and restoring the
 * helpers around the reset. Drawing follows Direct3D's order: Clear, DeviceBegin, the sprite or
 * line Begin, the draw calls, the matching End calls, then DeviceEnd and Present. The Begin, End
 * and draw methods return false instead of throwing when their object has not been created.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using System.Windows.Forms;

namespace D3DWrapper
{
	/// <summary>
	/// Only one instance exists, reached through Instance. The device, sprite and line stay null
	/// until Init creates them.
	/// </summary>
	public class D3DManager
	{
		#region members

		/// <summary>
		/// Created by the first successful Init and reused after that; a null value means no device
		/// yet, which Clear, DeviceBegin, DeviceEnd and Present check.
		/// </summary>
		private Device m_Device;
		private Sprite m_Sprite;
		private Line m_Line;
		/// <summary>
		/// The parameters last built by Init or Resize; Reset passes them unchanged to
		/// Device.Reset.
		/// </summary>
		private PresentParameters	m_PresentParameters;

		#endregion

		#region Singleton

		// singleton objects
        static readonly D3DManager instance = new D3DManager();
		/// <summary>
		/// Private, so the static field holds the only instance; it is built when the type is
		/// initialized.
		/// </summary>
		private D3DManager(){}
		
		public static D3DManager Instance
		{
			get
			{
				return instance;
			}
		}

		#endregion

		#region Properties
        public Sprite Sprite
        {
            get
            {
                return this.m_Sprite;
            }
        }
        public Device Device
        {
            get
            {
                return this.m_Device;
            }
        }

		#endregion


        /// <summary>
        /// A second call keeps the existing device and only builds new parameters, sprite and line,
        /// disposing the old sprite and line; any failure shows a message box and returns false.
        /// </summary>
        public bool Init(Control renderWindow)
        {
            try
            {
                // creat the present parameters
                this.m_PresentParameters = new PresentParameters();
                this.m_PresentParameters.BackBufferHeight = renderWindow.Height;
                this.m_PresentParameters.BackBufferWidth = renderWindow.Width;
                // 16-bit colour with no alpha channel.
                this.m_PresentParameters.BackBufferFormat = Format.R5G6B5;
                this.m_PresentParameters.BackBufferCount = 1;
                this.m_PresentParameters.MultiSample = MultiSampleType.None;
                this.m_PresentParameters.MultiSampleQuality = 0;
                this.m_PresentParameters.SwapEffect = SwapEffect.Copy;
                this.m_PresentParameters.DeviceWindow = renderWindow;
                this.m_PresentParameters.Windowed = true;
                // No depth-stencil buffer is created, so every Clear in this class passes only
                // ClearFlags.Target; asking Direct3D to clear a depth buffer that does not exist
                // fails.
                this.m_PresentParameters.EnableAutoDepthStencil = false;
                this.m_PresentParameters.FullScreenRefreshRateInHz = 0;
                this.m_PresentParameters.PresentationInterval = PresentInterval.Default;
                // creat the device
                if (this.m_Device == null)
                {
                    // Uses adapter 0 with hardware rasterising and vertex processing done on the
                    // CPU.
                    this.m_Device = new Microsoft.DirectX.Direct3D.Device(0,
                        DeviceType.Hardware, renderWindow, CreateFlags.SoftwareVertexProcessing,
                        this.m_PresentParameters);
                }
            }
            catch
            {
                MessageBox.Show("Failed to create device", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                // Returning here leaves the sprite and line untouched, so after a failed first
                // call they stay null and the draw methods return false.
                return false;
            }
            try
            {
                // creat the sprite
                if (this.m_Sprite != null)
                {
                    // Disposing the old sprite frees its device resources before the replacement
                    // is created on the same device.
                    this.m_Sprite.Dispose();
                }
                this.m_Sprite = new Sprite(this.m_Device);
            }
            catch
            {
                MessageBox.Show("Failed to create sprite", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return false;
            }
            try
            {
                // creat the lines
                if (this.m_Line != null)
                {
                    this.m_Line.Dispose();
                }
                this.m_Line = new Microsoft.DirectX.Direct3D.Line(this.m_Device);
                // Every line from DrawLine, and every outlined rectangle, shares this antialiased
                // 3-pixel width.
                this.m_Line.Antialias = true;
                this.m_Line.Width = 3.0f;
            }
            catch
            {
                MessageBox.Show("Failed to create line", "Error", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Needs a prior successful Init, because the line, sprite and device are used here without
        /// null checks. The new back buffer takes the control's current Width and Height.
        /// </summary>
        public void Resize(Control renderWindow)
        {
            this.m_PresentParameters = new PresentParameters();
            this.m_PresentParameters.BackBufferHeight = renderWindow.Height;
            this.m_PresentParameters.BackBufferWidth = renderWindow.Width;
            this.m_PresentParameters.BackBufferFormat = Format.R5G6B5;
            this.m_PresentParameters.BackBufferCount = 1;
            this.m_PresentParameters.MultiSample = MultiSampleType.None;
            this.m_PresentParameters.MultiSampleQuality = 0;
            this.m_PresentParameters.SwapEffect = SwapEffect.Copy;
            this.m_PresentParameters.DeviceWindow = renderWindow;
            this.m_PresentParameters.Windowed = true;
            this.m_PresentParameters.EnableAutoDepthStencil = false;
            this.m_PresentParameters.FullScreenRefreshRateInHz = 0;
            this.m_PresentParameters.PresentationInterval = PresentInterval.Default;
            // The sprite and line hold device resources that must be released before Device.Reset
            // and recreated afterwards, so this lost, reset, restore order has to stay.
            this.m_Line.OnLostDevice();
            this.m_Sprite.OnLostDevice();
            this.m_Device.Reset(new PresentParameters[] { this.m_PresentParameters });
            this.m_Sprite.OnResetDevice();
            this.m_Line.OnResetDevice();
        }

        /// <summary>
        /// Follows the same release, reset and restore order as Resize but reuses the stored
        /// parameters, so the back buffer size stays the same.
        /// </summary>
        private void Reset()
        {
            this.m_Line.OnLostDevice();
            this.m_Sprite.OnLostDevice();
            this.m_Device.Reset(new PresentParameters[] { this.m_PresentParameters });
            this.m_Sprite.OnResetDevice();
            this.m_Line.OnResetDevice();
        }

        /// <summary>
        /// Fills the whole render target with an opaque colour; each component must be 0 to 255, or
        /// Color.FromArgb throws.
        /// </summary>
        public bool Clear(Control renderWindow, int red, int green, int blue)
        {
            if (this.m_Device == null)
            {
                return false;
            }
            // clear everything
            this.m_Device.Clear(ClearFlags.Target, Color.FromArgb(red, green, blue), 1.0f, 0);
            return true;
        }

        public bool DeviceBegin()
        {
            if (this.m_Device == null)
            {
                return false;
            }
            // Sprite and line drawing for the frame comes after this call, and DeviceEnd must
            // follow before Present.
            this.m_Device.BeginScene();
            return true;
        }

        public bool SpriteBegin()
        {
            if (this.m_Sprite == null)
            {
                return false;
            }
            // AlphaBlend lets the transparent pixels of colour-keyed textures show what is
            // underneath.
            this.m_Sprite.Begin(SpriteFlags.AlphaBlend);
            return true;
        }

        public bool LineBegin()
        {
            if (this.m_Line == null)
            {
                return false;
            }
            this.m_Line.Begin();
            return true;
        }

        public bool DeviceEnd()
        {
            if (this.m_Device == null)
            {
                return false;
            }
            this.m_Device.EndScene();
            return true;
        }

        public bool SpriteEnd()
        {
            if (this.m_Sprite == null)
            {
                return false;
            }
            this.m_Sprite.End();
            return true;
        }

        public bool LineEnd()
        {
            if (this.m_Line == null)
            {
                return false;
            }
            this.m_Line.End();
            return true;
        }

        /// <summary>
        /// Shows the back buffer in the window the device was created for in Init.
        /// </summary>
        public bool Present(Control renderWindow)
        {
            if (this.m_Device == null)
            {
                return false;
            }
            this.m_Device.Present();
            return true;
        }

        public bool DrawLine(int x1, int y1, int x2, int y2, int red, int green, int blue)
        {
            // draw stroke line
            if (this.m_Line == null)
            {
                return false;
            }
            // Line.Draw takes a polyline in screen pixels; two points give a single segment from
            // (x1, y1) to (x2, y2).
            Vector2[] vertexList = new Vector2[2];
            vertexList[0].X = x1;
            vertexList[0].Y = y1;
            vertexList[1].X = x2;
            vertexList[1].Y = y2;
            this.m_Line.Draw(vertexList, Color.FromArgb(red, green, blue));
            return true;
        }

        /// <summary>
        /// With empty true, the four edges are drawn as lines. Otherwise the area is filled by a
        /// Clear limited to the rectangle, which writes the colour directly with no blending.
        /// </summary>
        public bool DrawRectangle(Rectangle rect, int red, int green, int blue, bool empty)
        {
            if (this.m_Device == null)
            {
                return false;
            }
            if (empty == true)
            {
                // Right and Bottom are Left+Width and Top+Height. A Rectangle(10, 20, 30, 40)
                // gives vertical edges at x 10 and 40 and horizontal edges at y 20 and 60.
                this.DrawLine(rect.Left, rect.Top, rect.Right, rect.Top, red, green, blue);
                this.DrawLine(rect.Left, rect.Bottom, rect.Right, rect.Bottom, red, green, blue);
                this.DrawLine(rect.Left, rect.Top, rect.Left, rect.Bottom, red, green, blue);
                this.DrawLine(rect.Right, rect.Top, rect.Right, rect.Bottom, red, green, blue);
            }
            else
            {
                // Limiting Clear to this one rectangle leaves the rest of the render target as it
                // is.
                this.m_Device.Clear(ClearFlags.Target, Color.FromArgb(red, green, blue), 1.0f, 0, new Rectangle[] { rect });
            }
            return true;
        }
    }
}
