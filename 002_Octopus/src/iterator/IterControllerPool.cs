/*
 * Drives a set of number sliders and Galapagos gene pools from a flat array of doubles, and reads
 * their current values back in the same order. Targets are tracked in two lists as the base
 * controller reports them added or removed. SetData writes the sliders first and then each gene
 * pool gene by gene, and GetNumberOfValues and GetValueData follow the same order. With an
 * unchanged set of targets, index k of the array therefore refers to the same slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalapagosComponents;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace iterator
{
    public class IterControllerPool : IterController
    {
        /// <summary>
        /// Both lists keep insertion order, which fixes each target's slice of the value array.
        /// </summary>
        private List<GalapagosGeneListObject> gene_objects;
        private List<GH_NumberSlider> numSlider_objects;

        public IterControllerPool(string id) : base(id)
        {
            gene_objects = new List<GalapagosGeneListObject>();
            numSlider_objects = new List<GH_NumberSlider>();
        }

        public override Type[] GetAcceptedTypes()
        {
            return new Type[] { typeof(GH_NumberSlider), typeof(GalapagosGeneListObject) };
        }

        public override Type GetAssignableType()
        {
            return typeof(double[]);
        }

        /// <summary>
        /// Returns true whatever the object is; only sliders and gene pools are recorded.
        /// </summary>
        protected override bool OnTargetAdded(IGH_DocumentObject obj)
        {
            if (obj is GH_NumberSlider)
            {
                numSlider_objects.Add((GH_NumberSlider)obj);
            }
            else if (obj is GalapagosGeneListObject)
            {
                var gene = (GalapagosGeneListObject)obj;
                gene_objects.Add(gene);
            }

            return true;
        }

        protected override void OnTargetRemoved(IGH_DocumentObject obj)
        {
            if (obj is GH_NumberSlider)
            {
                numSlider_objects.Remove((GH_NumberSlider)obj);
            }
            else if (obj is GalapagosGeneListObject)
            {
                gene_objects.Remove((GalapagosGeneListObject)obj);
            }
        }

        public override void SetData(object data)
        {
            // Only an exact double[] is accepted, and anything else throws ArgumentException. A
            // null argument fails on GetType before this check is made.
            if (data.GetType().Equals(AssignableType))
            {
                double[] data_values = (double[])data;

                int nr = data_values.Length;
                int idx = 0;

                // Sliders take values first, in the order they were added.
                foreach (GH_NumberSlider s in numSlider_objects)
                {
                    if (idx >= nr)
                    {
                        // Running out of values while filling the sliders returns at once, so no
                        // gene pool is touched.
                        return;
                    }
                    else
                    {
                        // Slider values are written as given, with no clamping here. A NaN or
                        // infinite double makes the decimal conversion throw OverflowException.
                        s.Slider.Value = (decimal)data_values[idx++];
                    }
                }

                // Gene pools follow the sliders, in the order they were added, and each pool
                // consumes as many values as it has genes.
                foreach (GalapagosGeneListObject g in gene_objects)
                {
                    // If the array runs out, the remaining pools keep their current
                    // values.
                    if (idx >= nr) break;

                    // Uses the pool's gene count or whatever is left of the array, whichever is
                    // smaller. For example, 5 genes with 3 values left writes genes 0 to 2 only.
                    int used_count = g.Count <= nr - idx ? g.Count : nr - idx;
                    decimal minValue = g.Minimum;
                    decimal maxValue = g.Maximum;
                    decimal range = maxValue - minValue;

                    for (int i = 0; i < used_count; i++)
                    {
                        decimal curValue = (decimal)data_values[idx++];

                        // Values are clamped to the pool's range and mapped to 0..1: with minimum
                        // 0 and maximum 10, 2.5 becomes 0.25 and 12 becomes 1. When minimum equals
                        // maximum, one of the first two branches always applies, so nothing is
                        // ever divided by a zero range.
                        if (curValue <= minValue)
                            curValue = 0;
                        else if (curValue >= maxValue)
                            curValue = 1;
                        else
                            curValue = (curValue - minValue) / range;

                        g.set_NormalisedValue(i, curValue);
                    }
                }
            }
            else
            {
                throw new ArgumentException("Invalid controller data provided");
            }
        }

        /// <summary>
        /// Equals the number of values SetData can consume: one per slider plus one per gene.
        /// </summary>
        public int GetNumberOfValues()
        {
            int count = numSlider_objects.Count;

            foreach (GalapagosGeneListObject g in gene_objects)
            {
                count += g.Count;
            }

            return count;
        }

        /// <summary>
        /// Returns one triple of current value, minimum and maximum per slot, sliders first and
        /// then genes.
        /// </summary>
        public List<decimal[]> GetValueData()
        {
            List<decimal[]> l = new List<decimal[]>();

            foreach (GH_NumberSlider s in numSlider_objects)
            {
                l.Add(new decimal[] { s.CurrentValue, s.Slider.Minimum, s.Slider.Maximum });
            }

            foreach (GalapagosGeneListObject g in gene_objects)
            {
                for (int i = 0; i < g.Count; i++)
                {
                    // Converts a gene's 0..1 value back into its range, the inverse of SetData:
                    // 0.25 with minimum 0 and maximum 10 gives 2.5.
                    decimal curValue = g.get_NormalisedValue(i) * (g.Maximum - g.Minimum) + g.Minimum;
                    l.Add(new decimal[] { curValue, g.Minimum, g.Maximum });
                }
            }

            return l;
        }

        protected override void DuplicateData(IterController ctrl)
        {
            base.DuplicateData(ctrl);
        }

        /// <summary>
        /// Creates a pool with the same Id and passes it to DuplicateData, which here only calls
        /// the base.
        /// </summary>
        public override IterController Duplicate()
        {
            var ctrl = new IterControllerPool(Id);
            DuplicateData(ctrl);
            return ctrl;
        }
    }
}
