/*
 * Drives number sliders and Galapagos gene lists from one flat array of doubles. Targets are
 * sorted into two lists as the base controller adds and removes them through its hooks.
 * GetNumberOfValues and GetValueData report how many values the targets take and their current
 * values with bounds, and SetData writes an array back in that same order, sliders first and then
 * each gene of each gene list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

using GalapagosComponents;

namespace Octopus.Loop {
    public class IterControllerPool: IterController {

        /// <summary>
        /// Kept in the order targets were added; this order fixes which array slot drives which
        /// target.
        /// </summary>
        private List<GalapagosGeneListObject> gene_objects;
        private List<GH_NumberSlider> numSlider_objects;

        public IterControllerPool(string id) : base(id) {
            this.gene_objects = new List<GalapagosGeneListObject>();
            this.numSlider_objects = new List<GH_NumberSlider>();

        }

        public override Type[] GetAcceptedTypes() {
            return new Type[] {typeof(GH_NumberSlider), typeof(GalapagosGeneListObject) };
        }

        public override Type GetAssignableType() {
            return typeof(double[]);
        }

        /// <summary>
        /// Objects of any other type are still accepted, since true is returned, but are not
        /// stored, so SetData and GetValueData ignore them.
        /// </summary>
        protected override bool OnTargetAdded(IGH_DocumentObject obj) {
            if (obj is GH_NumberSlider) {
                this.numSlider_objects.Add((GH_NumberSlider)obj);
            } else if (obj is GalapagosGeneListObject) {
                var gn = (GalapagosGeneListObject)obj;
                this.gene_objects.Add(gn);
            }

            return true;
        }

        protected override void OnTargetRemoved(IGH_DocumentObject obj) {
            if (obj is GH_NumberSlider) {
                this.numSlider_objects.Remove((GH_NumberSlider)obj);
            } else if (obj is GalapagosGeneListObject) {
                this.gene_objects.Remove((GalapagosGeneListObject)obj);
            }
        }

        public override void SetData(object data) {
            // The runtime type must be exactly double[]; anything else throws ArgumentException,
            // and null data throws NullReferenceException at GetType.
            if (data.GetType().Equals(this.AssignableType)) {
                var values = (double[])data;
                int c = values.Length;
                int valCount = 0;

                // Sliders take values first, then genes, the order GetValueData lists them in. Once
                // the array is used up, the remaining sliders and genes keep their current values.
                // Extra values beyond GetNumberOfValues are ignored.
                foreach (var nslider in this.numSlider_objects) {
                    if (valCount >= c) { return; }
                    // The cast to decimal throws OverflowException for NaN, infinity or magnitudes
                    // beyond the decimal range.
                    nslider.Slider.Value = (decimal)values[valCount++];
                }

                foreach (var gene in this.gene_objects) {
                    if (valCount >= c) { break; }

                    // Takes as many values as the gene list has or as remain, whichever is fewer:
                    // with 5 genes and 3 values left, genes 0 to 2 are set and genes 3 and 4 keep
                    // their values.
                    int nVals = gene.Count <= (c - valCount) ? gene.Count : (c - valCount);

                    // Values are mapped linearly to 0..1 and clamped; with min 10 and max 20, 15
                    // becomes 0.5 and 25 becomes 1.
                    var min = gene.Minimum;
                    var max = gene.Maximum;
                    // When min equals max every value meets one of the first two branches, so df
                    // is never used as a zero divisor.
                    var df = max - min;

                    for(int i = 0; i < nVals; i++) {
                        decimal ivalue = (decimal)values[valCount++];

                        if (ivalue <= min) {
                            ivalue = 0.0m;
                        } else if(ivalue >= max) {
                            ivalue = 1.0m;
                        } else {
                            ivalue = (ivalue - min) / df;
                        }

                        gene.set_NormalisedValue(i, ivalue);
                    }
                }

            } else {
                throw new ArgumentException("Invalid controller data provided");
            }
        }


        /// <summary>
        /// Sum of one per slider and the gene count of each gene list; equals the number of entries
        /// GetValueData returns and the length SetData consumes fully.
        /// </summary>
        public int GetNumberOfValues() {
            int nvals = this.numSlider_objects.Count;
            foreach(var gene in this.gene_objects) {
                nvals += gene.Count;
            }
            return nvals;
        }

        /// <summary>
        /// Retrieves a list of all the values and the bounds
        /// </summary>
        /// <returns></returns>
        public List<decimal[]> GetValueData() {
            // Each entry is value, minimum, maximum; gene values are turned back from normalised
            // 0..1 into the gene's range, inverting the mapping in SetData.
            var values = new List<decimal[]>();
            foreach(var nslider in this.numSlider_objects) {
                values.Add(new decimal[] { nslider.CurrentValue, nslider.Slider.Minimum, nslider.Slider.Maximum });
            }
            foreach (var gene in this.gene_objects) {
                for(int i = 0; i < gene.Count; i++) {
                    decimal value = (gene.get_NormalisedValue(i) * (gene.Maximum - gene.Minimum) + gene.Minimum);
                    values.Add(new decimal[] { value, gene.Minimum, gene.Maximum });
                }
            }
            return values;
        }

        protected override void DuplicateData(IterController ctrl) {
            base.DuplicateData(ctrl);
        }

        public override IterController Duplicate() {
            // Builds a controller with the same Id and hands it to DuplicateData, which here only
            // calls the base implementation.
            var duplicate = new IterControllerPool(this.Id);
            this.DuplicateData(duplicate);

            return duplicate;
        }

    }
}
