/*
 * Maps a flat vector of doubles onto number sliders and gene pools, and reads their values back.
 * The base class reports each target through OnTargetAdded and OnTargetRemoved, which sort it into
 * a slider list or a gene-pool list. SetData writes the vector into those lists, sliders first and
 * then every gene of each pool. GetValueData reads them back in the same order, and
 * GetNumberOfValues gives the vector length that covers them all.
 */
using GalapagosComponents;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.ghSharpNeatLib.Iterator
{
    public class IterControllerPool : IterController
    {

        /// <summary>
        /// List order fixes each target's position in the vector: a pool added earlier takes the
        /// earlier slots.
        /// </summary>
        private List<GalapagosGeneListObject> gene_objects;
        private List<GH_NumberSlider> numSlider_objects;

        public IterControllerPool(String id)
            : base(id)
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
            return typeof(Double[]);
        }

        /// <summary>
        /// Objects of any other type go into neither list, yet the method still returns true.
        /// </summary>
        protected override bool OnTargetAdded(IGH_DocumentObject obj)
        {

            if (obj is GH_NumberSlider)
            {
                numSlider_objects.Add((GH_NumberSlider)obj);
            }
            else if (obj is GalapagosGeneListObject)
            {
                GalapagosGeneListObject gene_obj = (GalapagosGeneListObject)obj;
                gene_objects.Add(gene_obj);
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

        public override void SetData(Object data)
        {
            // The type must match exactly, so only a double[] passes; a float[] or an object[]
            // throws.
            if (!data.GetType().Equals(AssignableType))
                throw new ArgumentException("Invalid controller data provided");

            double[] data_vals = (double[])data;

            int num_data_vals = data_vals.Length;

            int num_filled = 0;

            // The vector is consumed sliders first, then gene pools, each in the order they were
            // added, the order GetValueData lists them in.
            foreach (GH_NumberSlider numSlider_obj in numSlider_objects)
            {
                if (num_filled >= num_data_vals)
                {
                    // shouldn't get here if there are checks to confirm
                    // the solution vector is the right length
                    return;
                }
                // The slider value is set as given, with no clamping here. Converting a NaN or
                // infinite double to decimal throws OverflowException.
                numSlider_obj.Slider.Value = (decimal)data_vals[num_filled++];

            }

            foreach (GalapagosGeneListObject gene_obj in gene_objects)
            {
                // A short vector leaves the remaining genes unchanged. Surplus values are ignored.
                if (num_filled >= num_data_vals)
                {
                    break;
                }

                // The pool takes either its own gene count or the values still left, whichever is
                // smaller. For example, with 3 values left and a pool of 5 genes, only genes 0 to
                // 2 are set.
                int num_to_fill = gene_obj.Count <=
                    (num_data_vals - num_filled) ?
                    gene_obj.Count :
                    (num_data_vals - num_filled);

                decimal min = gene_obj.Minimum;
                decimal max = gene_obj.Maximum;
                decimal range = max - min;

                for (int j = 0; j < num_to_fill; j++)
                {
                    decimal val = (decimal)data_vals[num_filled++];
                    // Each value is clamped and normalised to 0 to 1. With min 10 and max 20, a
                    // value of 15 gives 0.5, 8 gives 0 and 25 gives 1. When min equals max, every
                    // value falls into one of the first two branches, so the division by a zero
                    // range is never reached.
                    if (val <= min)
                    {
                        val = 0;
                    }
                    else if (val >= max)
                    {
                        val = 1;
                    }
                    else
                    {
                        val = (val - min) / range;
                    }
                    gene_obj.set_NormalisedValue(j,val);
                }

            }


        }

        public int GetNumberOfValues()
        {
            // Each slider counts as one value and each pool counts as one value per gene.
            int num_values = numSlider_objects.Count;
            foreach (GalapagosGeneListObject gene_obj in gene_objects)
            {
                num_values += gene_obj.Count;
            }
            return num_values;
        }

        public List<decimal[]> GetValueData()
        {
            List<decimal[]> val_data = new List<decimal[]>();

            foreach (GH_NumberSlider slider in numSlider_objects)
            {
                // Each entry is {current value, minimum, maximum}, so callers can check bounds for
                // each position in the vector.
                val_data.Add(new decimal[]{ slider.CurrentValue, slider.Slider.Minimum, 
                    slider.Slider.Maximum });
            }

            foreach (GalapagosGeneListObject gene_obj in gene_objects)
            {
                for (int i = 0; i < gene_obj.Count; i++)
                {
                    // get the normalized val and convert to orig range
                    decimal val = gene_obj.get_NormalisedValue(i) * 
                        (gene_obj.Maximum - gene_obj.Minimum) + gene_obj.Minimum;
                    val_data.Add(new decimal[]{val, gene_obj.Minimum,
                            gene_obj.Maximum });
                }
            }
            return val_data;
        }

        /// <summary>
        /// Copies the data of this iterator controller into <paramref name="ctrl"/>. 
        /// </summary>
        /// <param name="ctrl"></param>
        protected override void DuplicateData(IterController ctrl)
        {
            base.DuplicateData(ctrl);
        }

        /// <summary>
        /// Returns an IterControllerPool object that contains the same data
        /// as this pool. 
        /// </summary>
        /// <returns></returns>
        public override IterController Duplicate()
        {
            // The copy starts with the same id, and DuplicateData then fills in the rest of its
            // data.
            IterControllerPool pool = new IterControllerPool(this.Id);
            DuplicateData(pool);
            return pool;
        }

        
          
    }
}
