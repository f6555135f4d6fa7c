/*
 * Builds a form whose docked panel is the render window, loads each command-line image as a
 * texture with magenta as its colour key, places the images left to right, and redraws them on
 * every Paint. D3DManager is initialised on the panel first, because D3DTextureManager takes its
 * Device and Sprite. Each frame runs Clear, DeviceBegin, sprite drawing between SpriteBegin and
 * SpriteEnd, outlining between LineBegin and LineEnd, then DeviceEnd and Present, in that order. A
 * resize rebuilds the device's buffers and repaints, and closing the form shuts the texture cache
 * down.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace D3DWrapper.Example
{
    /// <summary>
    /// Plays the editor's part: a form whose panel is the render window, showing the image files
    /// named on the command line side by side, each outlined.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "D3DWrapper example", ClientSize = new Size(640, 360) };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            D3DManager manager = D3DManager.Instance;
            if (!manager.Init(panel))
            {
                return;
            }
            D3DTextureManager textures = D3DTextureManager.Instance;
            textures.Init(manager.Device, manager.Sprite);
            List<int> ids = new List<int>();
            List<Rectangle> places = new List<Rectangle>();
            // All images sit at y 20, each starting 20 pixels right of the previous one's right
            // edge: widths 100 and 50 put them at x 20 and 140.
            int x = 20;
            foreach (string file in args)
            {
                int id = textures.LoadTexture(file, Color.Magenta.ToArgb());
                ids.Add(id);
                places.Add(new Rectangle(x, 20, textures.GetTextureWidth(id), textures.GetTextureHeight(id)));
                x += textures.GetTextureWidth(id) + 20;
            }
            panel.Paint += delegate
            {
                manager.Clear(panel, 40, 60, 90);
                manager.DeviceBegin();
                manager.SpriteBegin();
                for (int i = 0; i < ids.Count; ++i)
                {
                    textures.Draw(ids[i], places[i].X, places[i].Y, new Rectangle(Point.Empty, places[i].Size));
                }
                manager.SpriteEnd();
                manager.LineBegin();
                foreach (Rectangle place in places)
                {
                    manager.DrawRectangle(place, 255, 220, 0, true);
                }
                manager.LineEnd();
                manager.DeviceEnd();
                manager.Present(panel);
            };
            panel.Resize += delegate
            {
                manager.Resize(panel);
                panel.Invalidate();
            };
            form.FormClosed += delegate { textures.ShutDown(); };
            Application.Run(form);
        }
    }
}
