/*
 * A WinForms window titled "Iterator" that hosts one IteratorCanvas filling it and passes the
 * document to show on to that canvas.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace iterator
{
    public class IteratorDocumentEditor : Form
    {
        IteratorCanvas canvas;

        public IteratorDocumentEditor()
        {
            this.Size = new System.Drawing.Size(800, 400);
            this.Load += new EventHandler(this.formLoad);
            this.Resize += new EventHandler(this.formResize);

            // The canvas starts at 800 by 400 to match the form's initial size.
            canvas = new IteratorCanvas();
            this.Text = "Iterator";
            this.ShowIcon = false;           
            canvas.Location = new Point(0, 0);
            canvas.Size = new Size(800, 400);
            this.Controls.Add(canvas);           
        }

        public void setActiveDocument(IteratorDocument doc)
        {
            // The canvas, not the form, holds the active document.
            this.canvas.ActiveDocument = doc;
        }

        protected void formLoad(Object sender, EventArgs a)
        {            
        }

        protected void formResize(Object sender, EventArgs a)
        {   
            // Keeps the canvas the same size as the form whenever the form is resized.
            this.canvas.Size = new Size(this.Size.Width, this.Size.Height);
        }
    }
}
