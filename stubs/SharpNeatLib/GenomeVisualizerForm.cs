// Replacement for the genome viewer window that comes with SharpNeatLib's tools (not served): a WinForms form that
// draws a genome's neurons in layers (inputs and bias at the top, hidden in the middle, outputs at the bottom) and its
// connections, blue for positive and red for negative weights, thicker for larger ones.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using SharpNeatLib.NeuralNetwork;

namespace SharpNeatLib.NeatGenome
{
    public class GenomeVisualizerForm : Form
    {
        readonly NeatGenome genome;

        public GenomeVisualizerForm(NeatGenome genome)
        {
            this.genome = genome;
            Text = "Network " + genome.GenomeId;
            ClientSize = new Size(480, 360);
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        /// <summary>The position of each neuron in a client area of the given size.</summary>
        public Dictionary<uint, PointF> Layout(Size area)
        {
            var rows = new[]
            {
                genome.NeuronGeneList.Where(n => n.NeuronType == NeuronType.Bias || n.NeuronType == NeuronType.Input).ToList(),
                genome.NeuronGeneList.Where(n => n.NeuronType == NeuronType.Hidden).ToList(),
                genome.NeuronGeneList.Where(n => n.NeuronType == NeuronType.Output).ToList()
            };
            var positions = new Dictionary<uint, PointF>();
            for (int r = 0; r < rows.Length; r++)
                for (int i = 0; i < rows[r].Count; i++)
                    positions[rows[r][i].InnovationId] = new PointF(area.Width * (i + 1f) / (rows[r].Count + 1), area.Height * (r * 2 + 1f) / 6);
            return positions;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var positions = Layout(ClientSize);
            double max = Math.Max(1e-9, genome.ConnectionGeneList.Select(c => Math.Abs(c.Weight)).DefaultIfEmpty(1).Max());
            foreach (var c in genome.ConnectionGeneList)
            {
                if (!positions.TryGetValue(c.SourceNeuronId, out var a) || !positions.TryGetValue(c.TargetNeuronId, out var b)) continue;
                using (var pen = new Pen(c.Weight >= 0 ? Color.RoyalBlue : Color.Firebrick, (float)(1 + 3 * Math.Abs(c.Weight) / max)))
                {
                    if (c.SourceNeuronId == c.TargetNeuronId) g.DrawEllipse(pen, a.X, a.Y - 24, 20, 20);
                    else g.DrawLine(pen, a, b);
                }
            }
            foreach (var n in genome.NeuronGeneList)
            {
                var p = positions[n.InnovationId];
                var fill = n.NeuronType == NeuronType.Bias ? Brushes.Gray : n.NeuronType == NeuronType.Input ? Brushes.LightGreen
                    : n.NeuronType == NeuronType.Output ? Brushes.Orange : Brushes.LightYellow;
                g.FillEllipse(fill, p.X - 10, p.Y - 10, 20, 20);
                g.DrawEllipse(Pens.Black, p.X - 10, p.Y - 10, 20, 20);
                g.DrawString(n.ActivationFunction?.FunctionId ?? "", Font, Brushes.Black, p.X + 12, p.Y - 6);
            }
        }
    }
}
