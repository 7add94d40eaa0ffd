using System;
using System.Collections.Generic;
using System.Linq;
using approx;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino;

namespace Octopus.Explicit
{
    /// <summary>
    /// Stateless collection of pool helpers. Most methods change their list arguments in place.
    /// Solutions are compared by minimising every objective.
    /// </summary>
    public class Helper
    {
        public Helper()
        {
        }



        /// <summary>
        /// Checks whether the submitted List of OctoSolutions is 
        /// containing all Solutions with the same structure. 
        /// </summary>
        /// <param name="pool">List of OctoSolutions, we want 
        /// checking</param>
        /// <returns>True for structural integrity</returns>
        public bool checkSolutionPoolForIntegrity(
            List<OctoSolution> pool,
            ref int objDim,
            ref int geneDim)
        {
            if (pool == null) return false;
            if (pool.Count == 0) return false;

            try
            {
                // Parameters must be non-empty, but zero objectives are accepted. This lets pools
                // that have not been evaluated yet pass.
                if (pool[0].Parameters == null) return false;
                int d = pool[0].Parameters.Count;
                if (d == 0) return false;
                foreach (OctoSolution ind in pool)
                {
                    if (ind.Parameters.Count != d) return false;
                }
                // geneDim is written before the objective check. It can therefore be updated even
                // when the method then returns false.
                geneDim = d;

                if (pool[0].Objectives == null) return false;
                int c = pool[0].Objectives.Count;
                foreach (OctoSolution ind in pool)
                {
                    if (ind.Objectives.Count != c) return false;
                }
                objDim = c;
            }
            catch
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Get array of the objective arrays. 
        /// </summary>
        /// <param name="pool">source, list of solutions</param>
        /// <returns>array of objective arrays</returns>
        public double[][] getObjArrays(List<OctoSolution> pool)
        {
            double[][] res = new double[pool.Count][];
            int i = 0;
            foreach (OctoSolution sol in pool)
            {
                double[] objA = sol.getObjArray();
                res[i] = objA;
                i++;
            }
            return res;
        }

        /// <summary>
        /// Get array of the parameter arrays. 
        /// </summary>
        /// <param name="pool">source, list of solutions</param>
        /// <returns>array of parameter arrays</returns>
        public double[][] getParamArrays(List<OctoSolution> pool)
        {
            double[][] res = new double[pool.Count][];
            int i = 0;
            foreach (OctoSolution sol in pool)
            {
                double[] par = sol.getParamArray();
                res[i] = par;
                i++;
            }
            return res;
        }


        /// <summary>
        /// Converts from GH_Structure to nested list
        /// </summary>
        /// <param name="struc">GH data structure holding GH_OctoSolution 
        /// items</param>
        /// <param name="deepCopy">whether O need to deep copy the 
        /// individuals or not</param>
        /// <returns>two dimensional list</returns>
        public List<List<OctoSolution>>
            convertFromGH_Structure(
            GH_Structure<GH_OctoSolution> struc,
            bool deepCopy = false)
        {
            List<List<OctoSolution>> res =
                new List<List<OctoSolution>>();
            // Branch paths are dropped. Only branch order is kept in the outer list.
            for (int i = 0; i < struc.Branches.Count; i++)
            {
                List<OctoSolution>
                    branch = new List<OctoSolution>();
                // With deepCopy false, the lists share the same OctoSolution objects as the GH
                // wrappers, and changes show through.
                if (deepCopy)
                {
                    for (int j = 0;
                        j < struc.Branches[i].Count;
                        j++)
                    {
                        branch.Add(struc[i][j].Value.DeepCopy());
                    }
                }
                else
                {
                    for (int j = 0;
                        j < struc.Branches[i].Count;
                        j++)
                    {
                        branch.Add(struc[i][j].Value);
                    }
                }
                res.Add(branch);
            }
            return res;
        }


        /// <summary>
        /// Converts from GH_Structure to nested list
        /// </summary>
        /// <param name="struc">GH data structure holding GH_OctoSolution 
        /// items</param>
        /// <returns>two dimensional list</returns>
        public List<List<Double>>
            convertFromGH_Structure(
            GH_Structure<GH_Number> struc)
        {
            List<List<Double>> res =
                new List<List<Double>>();
            for (int i = 0; i < struc.Branches.Count; i++)
            {
                List<Double>
                    branch = new List<Double>();
                foreach (GH_Number djq in struc.Branches[i])
                {
                    double xx = djq.Value;
                    branch.Add(xx);
                }
                res.Add(branch);
            }
            return res;
        }

        /// <summary>
        /// Converts from 2d-list to GH_Structure
        /// </summary>
        /// <param name="twoDimList">nested list</param>
        /// <param name="p">GH_Path of parent structure</param>
        /// <returns>two dimensional list</returns>
        public GH_Structure<GH_Integer>
            convert2dimListToGH_Structure(
            List<List<int>> twoDimList,
            GH_Path p)
        {
            GH_Structure<GH_Integer>
            struc = new GH_Structure<GH_Integer>();
            int i = 0;
            foreach (List<int> oct in twoDimList)
            {
                // Each inner list becomes branch p plus its index. Example: p {0} gives {0;0},
                // {0;1}, and so on.
                GH_Path path = p.AppendElement(i);
                List<GH_Integer>
                    sols = new List<GH_Integer>();
                foreach (int os in oct)
                {
                    sols.Add(new GH_Integer(os));
                }
                struc.AppendRange(sols, path);
                i++;
            }

            return struc;
        }



        /// <summary>
        /// Converts from 2d-list to GH_Structure
        /// </summary>
        /// <param name="twoDimList">nested list</param>
        /// <param name="p">GH_Path of parent structure</param>
        /// <returns>two dimensional list</returns>
        public GH_Structure<GH_OctoSolution>
            convert2dimListToGH_Structure(
            List<List<OctoSolution>> twoDimList,
            GH_Path p)
        {
            GH_Structure<GH_OctoSolution>
            struc = new GH_Structure<GH_OctoSolution>();
            int i = 0;
            foreach (List<OctoSolution> oct in twoDimList)
            {
                // Each inner list becomes branch p plus its index, in list order.
                GH_Path path = p.AppendElement(i);
                List<GH_OctoSolution>
                    sols = new List<GH_OctoSolution>();
                foreach (OctoSolution os in oct)
                {
                    sols.Add(new GH_OctoSolution(os));
                }
                struc.AppendRange(sols, path);
                i++;
            }

            return struc;
        }


        /// <summary>
        /// Converts List of OctoSolutions to List of GH_OctoSolutions
        /// </summary>
        /// <param name="lst">original list</param>
        /// <returns>new GH list</returns>
        public List<GH_OctoSolution>
            convertToGH_List(
            List<OctoSolution> lst)
        {
            List<GH_OctoSolution>
                res = new List<GH_OctoSolution>();
            foreach (OctoSolution os in lst)
            {
                res.Add(
                    new GH_OctoSolution(os));
            }
            return res;
        }



        /// <summary>
        /// Converts List  of GH_OctoSolution to List of OctoSolutions 
        /// </summary>
        /// <param name="lst">original list</param>
        /// <param name="deepCopy">whether O need to clone the individuals or 
        /// not</param>
        /// <returns>new list</returns>
        public List<OctoSolution>
            convertFromGH_List(
            List<GH_OctoSolution> lst,
            bool deepCopy = false)
        {
            List<OctoSolution>
                res = new List<OctoSolution>();
            // With deepCopy false, the result shares the wrapped objects.
            if (deepCopy)
            {
                foreach (GH_OctoSolution os in lst)
                {
                    res.Add(os.Value.DeepCopy());
                }
            }
            else
            {
                foreach (GH_OctoSolution os in lst)
                {
                    res.Add(os.Value);
                }
            }
            return res;
        }


        #region simulated binary crossover
        /// <summary>
        /// Simulated binary crossover for two son solutions. Now ATTENTION
        /// the method DESTROYS its inputs. It takes as inputs the two parent
        /// solutions as ref. Then the method computes the crossovered children
        /// inside the same value. This is memory efficient.
        /// NOTE: Value, recombination probability, and Random Number Generator 
        /// are stored outside in order to enable fast repeated calls.
        /// </summary>
        /// <param name="A">First Parent, soon to be son</param>
        /// <param name="B">Second Parent, soon to be son</param>
        /// <param name="eta_c">
        /// Distribution Index</param>
        /// <param name="Probability">
        /// Probability is an outer value for performance, recommend 0.9</param>
        /// <param name="random">
        /// Random number generator. This is provided outsides for performance and
        /// to be able to use a specific random number stream.</param>
        public void SimulatedBinaryCrossover(
            System.Random random,
            ref OctoSolution A,
            ref OctoSolution B,
            double eta_c,
            double Probability)
        {
            // NOTE: keep in mind that I alter the parents
            // so parents need to be ref for that to work
            List<Gene> x1_ = A.Parameters;
            List<Gene> x2_ = B.Parameters;

            // The bounds span the whole double range. This makes betaGSD very large and alphaGSD
            // close to 2, so the spread depends mainly on the random draw and eta_c.
            double[] myMinList = new double[A.Parameters.Count];
            double[] myMaxList = new double[A.Parameters.Count];
            for (int i = 0; i < A.Parameters.Count; i++)
            {
                myMinList[i] = double.MinValue;
            }
            for (int i = 0; i < A.Parameters.Count; i++)
            {
                myMaxList[i] = double.MaxValue;
            }


            for (int i = 0; i < A.Parameters.Count; i++)
            {
                // A gene is recombined only when the draw exceeds Probability. Otherwise it is
                // left unchanged.
                if (random.NextDouble() <= Probability) continue;
                // Genes that are almost equal are skipped. This also keeps y2 - y1 away from zero
                // in the divisions below.
                if (Math.Abs(A.Parameters[i].value
                    - B.Parameters[i].value) <= 0.00000000000001) continue;

                double y1, y2;

                if (A.Parameters[i].value
                    < B.Parameters[i].value)
                {
                    y1 = A.Parameters[i].value;
                    y2 = B.Parameters[i].value;
                }
                else
                {
                    y1 = B.Parameters[i].value;
                    y2 = A.Parameters[i].value;
                }

                double numberGreaterThanFiftyPercent
                    = random.NextDouble();
                double lowerBound = myMinList[i];
                double upperBound = myMaxList[i];
                double betaGSD =
                    1.0 + (2.0 * (y1 - lowerBound) / (y2 - y1));
                double alphaGSD =
                    2.0 - Math.Pow(betaGSD, -(eta_c + 1.0));

                // calculate bounds
                double betaq1 =
                    numberGreaterThanFiftyPercent <= (1.0 / alphaGSD)
                    ? Math.Pow(numberGreaterThanFiftyPercent * alphaGSD,
                    (1.0 / (eta_c + 1.0)))
                    : Math.Pow((1.0 / (2.0 - numberGreaterThanFiftyPercent * alphaGSD)),
                    (1.0 / (eta_c + 1.0)));
                // c1 is placed below the parents' midpoint and c2 above it, each spread by betaq
                // times the parent gap. Larger eta_c keeps the children closer to their parents.
                double c1 = Math.Min(Math.Max(
                   0.5 * ((y1 + y2) - betaq1 * (y2 - y1)),
                   lowerBound), upperBound);

                betaGSD = 1.0 +
                     (2.0 * (upperBound - y2) / (y2 - y1));
                alphaGSD = 2.0 - Math.Pow(betaGSD, -(eta_c + 1.0));

                double betaq2 =
                    numberGreaterThanFiftyPercent <= (1.0 / alphaGSD)
                    ? Math.Pow(numberGreaterThanFiftyPercent * alphaGSD,
                    (1.0 / (eta_c + 1.0)))
                    : Math.Pow((1.0 / (2.0 - numberGreaterThanFiftyPercent * alphaGSD)),
                    (1.0 / (eta_c + 1.0)));
                double c2 = Math.Max(Math.Min(
                   0.5 * ((y1 + y2) + betaq2 * (y2 - y1)),
                   upperBound), lowerBound);

                if (c1 < lowerBound)
                    c1 = lowerBound;
                if (c2 < lowerBound)
                    c2 = lowerBound;
                if (c1 > upperBound)
                    c1 = upperBound;
                if (c2 > upperBound)
                    c2 = upperBound;

                // SWAP
                if (random.NextDouble() > Probability)
                {
                    // Genes are changed through A.Parameters and B.Parameters, so both parent
                    // objects are modified in place.
                    x1_[i].value = c2;
                    x2_[i].value = c1;
                }
                else
                {
                    x1_[i].value = c1;
                    x2_[i].value = c2;
                }

            }
        }
        #endregion

        /// <summary>
        /// calculates value based environmental selection for 
        /// trimming a HypE Pareto-Archive
        /// </summary>
        /// <param name="front_part">layers of pareto fronts, 
        /// greedyly add Pareto layers until you have less 
        /// than alpha Points Left in the pool of the archive</param>
        /// <param name="alpha">size of the pareto archive</param>
        /// <param name="others">Other solutions which will not be 
        /// part of the pareto archive</param>
        /// <param name="refPtCoord">reference point coordinate, 
        /// this method only works for normalized pareto fronts. 
        /// Hence, we can simply choose a point with coordinates 
        /// (1.0, 1.0, ... , 1.0) as reference point</param>
        /// <returns>list of the solutions, which remain in the archive</returns>
        public List<OctoSolution> environmentalSelection_HV(
            List<List<OctoSolution>> front_part,
            int alpha,
            ref List<OctoSolution> others,
            double refPtCoord
            )
        {
            #region count solutions in the layers of pareto fronts
            int sumLayer = 0;
            foreach (List<OctoSolution> part in front_part)
            {
                sumLayer += part.Count;
            }
            #endregion

            // layerweise copy to A until size enough
            #region copy pareto layers into an archive until the archive is large enough
            #region move the pareto layers with a layer-sum below alpha directly into the others-bin
            // iterate backwards through the list of paretolayers
            // move all paretolayers, whose sum is below alpha, into the others-bin
            for (int i = front_part.Count - 1; i >= 0; i--)
            {
                // Layers are dropped from the back (worst rank) as long as the remaining count
                // stays at least alpha. Example: layers of 5, 4 and 6 with alpha 8. The last layer
                // moves to others (15 - 6 = 9 >= 8), then the loop stops because 9 - 4 = 5 < 8.
                if (sumLayer - front_part[i].Count < alpha)
                {
                    break;
                }
                others.AddRange(front_part[i]);
                sumLayer -= front_part[i].Count;
                // front_part is modified in place. Removed layers end up in others, so the caller
                // sees the changes in both lists.
                front_part.RemoveAt(i);
            }
            #endregion

            // now sort into the pareto archive
            if (sumLayer > alpha)
            {
                // Only the last kept layer is thinned. It is passed both as the layer list and as
                // fp, so removals from fp shrink that same layer inside front_part. In the
                // example, one solution is removed to go from 9 to 8.
                hypeReduction_CZ(
                    front_part,
                    front_part[front_part.Count - 1],
                    alpha,  // size of archive
                    ref others,
                    refPtCoord
                    );
            }
            #endregion

            #region turn paretofront into a one dimensional paretofront representation
            sumLayer = 0;
            foreach (List<OctoSolution> part in front_part)
            {
                sumLayer += part.Count;
            }

            List<OctoSolution> A = new List<OctoSolution>();
            foreach (List<OctoSolution> pareto in front_part)
            {
                A.AddRange(pareto);
            }
            #endregion
            return A;
        }


        #region normalization of the pareto front according to rule of deb
        /// <summary>
        /// Determines the maximum and minimum value of each objective 
        /// in the given set.
        /// </summary>
        /// <param name="maxObjVals"></param>
        /// <param name="minObjVals"></param>
        /// <param name="set"></param>
        public void getMaxMinValues(
            ref double[] maxObjVals,
            ref double[] minObjVals,
            double[][] set)
        {
            // determine dimension from data
            int dim = set[0].Length;

            // initialize maximum values of each objective
            for (int i = 0; i < dim; i++)
            {
                // The caller allocates both arrays with at least dim entries. An empty set throws
                // when set[0] is read.
                maxObjVals[i] = double.MinValue;
            }

            // initialize minimum values of each objective
            for (int i = 0; i < dim; i++)
            {
                minObjVals[i] = double.MaxValue;
            }

            // get the maximum and minimum objective values of the 
            // first front
            for (int i = 0; i < set.Length; i++)
            {
                for (int j = 0; j < set[i].Length; j++)
                {
                    maxObjVals[j] = Math.Max(maxObjVals[j], set[i][j]);
                    minObjVals[j] = Math.Min(minObjVals[j], set[i][j]);
                }
            }
        }
        #endregion


        #region hype reduction
        public void hypeReduction_CZ(
            List<List<OctoSolution>> partp,
            List<OctoSolution> fp,
            int alpha,
            ref List<OctoSolution> others,
            double refPtCoord)
        {
            if (partp.Count == 0) return;
            if (partp[0].Count == 0) return;
            // The objective count comes from the first solution of the first layer. Every solution
            // in fp must have the same count.
            int dim = partp[0][0].Objectives.Count();


            List<OctoSolution> dummyList = new List<OctoSolution>();
            List<OctoSolution> dummyList2 = new List<OctoSolution>();
            PartitionIntoParetoFront(fp.ToArray(), ref dummyList, ref dummyList2);


            ///////////////////////////////////////////////////////////////////////////
            // now we normalize the front
            double[] maximumValue = new double[dim];
            double[] minimumValue = new double[dim];
            // Minimum and maximum are taken over fp only, so normalisation is relative to the
            // layer being thinned.
            for (int k = 0; k < dim; k++) maximumValue[k] = double.MinValue;
            for (int k = 0; k < dim; k++) minimumValue[k] = double.MaxValue;
            foreach (OctoSolution ind in fp)
            {
                for (int j = 0; j < ind.Objectives.Count; j++)
                {
                    maximumValue[j] = Math.Max(maximumValue[j], ind.Objectives[j].value);
                    minimumValue[j] = Math.Min(minimumValue[j], ind.Objectives[j].value);
                }
            }

            // copy front into double array
            double[][] frontArr = new double[fp.Count][];
            for (int i = 0; i < fp.Count; i++)
            {
                // getObjArray row i matches fp[i]. That alignment is what lets the removal index
                // map back to fp.
                frontArr[i] = fp[i].getObjArray();
            }

            // normalize double array
            double[][] hypeFront = getNormalizedFront(
                frontArr,
                maximumValue,
                minimumValue);


            // view normalized front
            int felix = 0;
            // felix counts solutions across all layers, not just fp. The loop therefore removes
            // exactly felix - alpha members of fp.
            foreach (List<OctoSolution> part in partp)
            {
                felix += part.Count;
            }
            double[] refPt = new double[dim];
            for (int i = 0; i < refPt.Length; i++)
            {
                refPt[i] = refPtCoord + 0.0;
            }

            // check for duplicates
            List<int> myKachel = getDuplicateObjectives(hypeFront);

            // actual reduction
            for (; felix > alpha; felix--)
            {

                double result = 0.0;
                int indexOfFront = 0;

                // remove duplicate first

                if (myKachel.Count > 0)
                {
                    // A duplicate is removed before any approximation is run. Its hypervolume
                    // contribution is taken as zero.
                    result = 0.0;
                    indexOfFront = myKachel[0];
                    myKachel.RemoveAt(0);
                }
                else
                {
                    List<approx.Point> vals = new List<approx.Point>();
                    LHCApprox lhc = new LHCApprox(
                        0.1,
                        0.775,
                        0.2,
                        1000000L,
                        0.25);
                    approx.Point pt = lhc.calcLC(
                        hypeFront,
                        refPt,
                        dim,
                        0.01,
                        0.0001,
                        ref vals);
                    RhinoApp.WriteLine("one pt removed");
                    result = pt.approximatedContribution;
                    indexOfFront = pt.index;
                }

                
                ////////////////////////////////////////////////
                // remove old row
                others.Add(fp[indexOfFront]);

                // remove element from normalized front, it has the least hv contribution !
                fp.RemoveAt(indexOfFront);
                double[][] altHypeFront = new double[hypeFront.Length - 1][];

                // transfer all rows of array except the one with least hv contribution
                int cnt = 0;
                for (int j = 0; j < hypeFront.Length; j++)
                {
                    // Rows are copied by reference. Only the outer array is rebuilt, one row
                    // shorter.
                    if (j != indexOfFront) altHypeFront[cnt++] = hypeFront[j];
                }
                hypeFront = altHypeFront;
            }
        }
        #endregion



        /// <summary>
        /// calculate the minimum hv contribution among all individuals 
        /// in the archive and return the index of the individual having 
        /// the minimum hv contribution. Normally, one would return the minimum hv 
        /// contribution to, however, it is not possible to always add the 
        /// same value to the hvc value (dependent on reference point and how 
        /// normalized the values in the hv are).
        /// </summary>
        /// <param name="dataNormalized"></param>
        /// <param name="refPt"></param>
        /// <param name="dim"></param>
        /// <returns></returns>
        public double calc_Min_HV_Contribution(
            double[][] dataNormalized,
            double[] refPt,
            int dim,
            ref int index,
            double delta = 0.01,
            double eps = 0.0001)
        {
            // values for all individuals
            List<double> values = new List<double>();

            // indices for all individuals
            List<int> indices = new List<int>();

            // purge duplicates
            List<int> myKachel = getDuplicateObjectives(dataNormalized);
            // myKachel is descending, so each removal from dataNormalized leaves the smaller
            // pending indices valid.
            for (int i = 0; i < myKachel.Count; i++)
            {
                double[][] half = new double[dataNormalized.Length - 1][];
                int zz = 0;
                for (int k = 0; k < dataNormalized.Length; k++)
                {
                    if (k != myKachel[i])
                    {
                        half[zz++] = dataNormalized[k];
                    }
                }
                dataNormalized = half;
            }



            // this has to be calculated differently, for many dimensions 
            // and individuals we might easily exceed the highest accurate 
            // value for the hypervolumne in that type of system
            // 

            // the actual value
            int minIndex = 0;
            try
            {
                LHCApprox lhc = new LHCApprox(
                    0.1,
                    0.775,
                    0.2,
                    long.MaxValue,
                    0.25);
                List<approx.Point>
                    vals = new List<approx.Point>();
                approx.Point asqq = lhc.calcLC(
                    dataNormalized,
                    refPt,
                    dim,
                    delta,
                    eps,
                    ref vals);
                // The returned index refers to dataNormalized after duplicates were purged, not to
                // the caller's original rows.
                int minimumIndex = (asqq.index);
                minIndex = minimumIndex;
                indices.Add(minimumIndex);
                values.Add(asqq.approximatedContribution);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(
                    "Error in HV Contribution approximation: "
                    + ex.Message);
                RhinoApp.WriteLine(
                    "StackTrace: " + ex.StackTrace);
                RhinoApp.WriteLine(
                    "InnerException: " + ex.InnerException);
                RhinoApp.WriteLine("Source: " + ex.Source);
            }

            index = minIndex;
            return values[0];
        }



        /// <summary>
        /// Returns indices of Duplicated or Near-Duplicated solutions 
        /// (values are in 0 to1 because of normalization)
        /// </summary>
        /// <param name="data">values</param>
        /// <param name="tolerance">maximum tolerance between value of 
        /// solution A and solution B</param>
        /// <returns></returns>
        public List<int> getDuplicateObjectives(
            List<List<double>> data,
            double tolerance = 0.0000000000001,
            double epsilonFactor = 10000000.0)
        {
            double[][] danA = new double[data.Count][];
            for (int i = 0; i < data.Count; i++)
            {
                danA[i] = data[i].ToArray();
            }
            return getDuplicateObjectives(danA, tolerance, epsilonFactor);
        }


        /// <summary>
        /// Returns indices of Duplicated or Near-Duplicated solutions 
        /// (values are in 0 to 1 because of normalization)
        /// </summary>
        /// <param name="data">values</param>
        /// <param name="tolerance">maximum tolerance between value of 
        /// solution A and solution B</param>
        /// <returns></returns>
        public List<int> getDuplicateObjectives(
            double[][] data,
            double tolerance = 0.0000000000001,
            double epsilonFactor = 10000000.0)
        {

            // total amount of objectives
            int objSize = data[0].Length;

            // list of the found duplicates
            List<int> duplicatedIndex = new List<int>();

            // Check for duplicates

            double epsilon = tolerance;
            for (int i = 0; i < data.Length; i++)
            {
                for (int j = i + 1; j < data.Length; j++)
                {
                    bool alreadyEqual = true;
                    for (int l = 0; l < objSize; l++)
                    {
                        // Two rows count as equal only when every objective differs by strictly
                        // less than epsilon. One larger gap marks the pair as different.
                        if (data[i][l] <= data[j][l] - epsilon
                            || data[i][l] >= data[j][l] + epsilon)
                        {
                            alreadyEqual = false;
                        }
                    }
                    // Only the earlier index i of an equal pair is recorded, so the last
                    // occurrence of each group of near-equal rows is the one kept.
                    if (alreadyEqual && !duplicatedIndex.Contains(i))
                    {
                        duplicatedIndex.Add(i);
                    }
                }
            }

            /////////////////////////////////
            // compare with epsilon closest to 0

            epsilon = double.Epsilon * epsilonFactor;
            for (int i = 0; i < data.Length; i++)
            {
                for (int j = i + 1; j < data.Length; j++)
                {
                    bool alreadyEqual = true;
                    for (int l = 0; l < objSize; l++)
                    {
                        if (data[i][l] <= data[j][l] - epsilon
                            || data[i][l] >= data[j][l] + epsilon)
                        {
                            alreadyEqual = false;
                        }
                    }
                    if (alreadyEqual && !duplicatedIndex.Contains(i))
                    {
                        duplicatedIndex.Add(i);
                    }
                }
            }

            // Descending order lets callers call RemoveAt in sequence without shifting indices
            // that are still pending.
            duplicatedIndex.Sort();
            duplicatedIndex.Reverse();
            return duplicatedIndex;
        }

        #region computeSPEA2AuxiliaryData for MOEA and COMBO
        /// <summary>
        /// Computes distances, strengths and fitness and other auxiliary data for 
        /// a pool of solutions.
        /// </summary>
        /// <param name="inds"></param>
        /// <param name="prefs"></param>
        public void ComputeSPEA2AuxiliaryData(
            OctoSolution[] inds,
            List<OctoSolution> prefs = null)
        {
            #region Calculate Distances and Strengths

            int maxObj = 0;
            foreach (OctoSolution ainds in inds)
                maxObj = Math.Max(ainds.Objectives.Count, maxObj);

            double[] maxObjVals = new double[maxObj];
            double[] minObjVals = new double[maxObj];

            // minObjVals and maxObjVals are filled by CalculateDistances and reused below to
            // normalise the distances to prefs.
            double[][] distances = CalculateDistances(inds, ref minObjVals, ref maxObjVals);

            foreach (OctoSolution individual in inds)
            {
                double _strength = 0;
                // First pass: strength is the number of individuals this one dominates.
                for (int i = 0; i < inds.Length; i++)
                {
                    if (ParetoDominates(individual.Objectives, inds[i].Objectives))
                    {
                        _strength++;
                    }
                }
                individual.strength = _strength;
            }

            #endregion

            #region Calculate Fitness

            // kth element; mentioned in the paper as 'kth'
            int k = (int)Math.Sqrt(inds.Length);

            double minFitness = double.MaxValue;
            double maxFitness = 0;
            double minDistToPointKept = double.MaxValue;
            double maxDistToPointKept = 0;

            for (int i = 0; i < inds.Length; i++)
            {
                double strengthsums = 0;
                for (int j = 0; j < inds.Length; j++)
                {
                    // Second pass: raw fitness is the sum of the strengths of everyone dominating
                    // inds[i]. Non-dominated individuals therefore get 0.
                    if (ParetoDominates(inds[j].Objectives, inds[i].Objectives))
                        strengthsums += inds[j].strength;
                }

                // strength is overwritten with the raw fitness. From here on the dominance counts
                // from the first pass are gone for this index.
                inds[i].strength = strengthsums;

                System.Random rTest = new System.Random();

                // OrderStatistics reorders distances[i] in place. The row only stays usable as an
                // unordered set of distances.
                double kThNNDist =
                Math.Sqrt(OrderStatistics(distances[i], k, rTest));

                // The density term lies in (0, 0.5] because the distance is non-negative. It
                // breaks ties between equally dominated individuals but never outweighs a strength
                // difference of 1 or more.
                inds[i].kthNNDistance = 1.0 / (2.0 + kThNNDist);
                inds[i].fitness = strengthsums + inds[i].kthNNDistance;

                if (prefs != null)
                {
                    double[] distancesFromPref = CalculateDistancesFromIndividual(
                        inds[i], prefs.ToArray(), minObjVals, maxObjVals);
                    double minDistFromPref = double.MaxValue;
                    foreach (double distancesFromPrefel in distancesFromPref)
                        minDistFromPref = Math.Min(distancesFromPrefel, minDistFromPref);

                    if (minDistFromPref < minDistToPointKept)
                        minDistToPointKept = minDistFromPref;
                    if (minDistFromPref > maxDistToPointKept)
                        maxDistToPointKept = minDistFromPref;

                    inds[i].DistanceToClosestPrefered = minDistFromPref;

                }

                if (inds[i].fitness > maxFitness)
                    maxFitness = inds[i].fitness;
                if (inds[i].fitness < minFitness)
                    minFitness = inds[i].fitness;
            }
            #endregion

            #region Normalize Fitnesses to prefered points
            if (prefs != null)
            {
                // The factor scales the preference distance so that the farthest preferred
                // distance adds about maxFitness. Because SumPoweredDistanceNormalized returns a
                // squared distance, Math.Sqrt turns it back into a Euclidean one.
                double factor = maxFitness / maxDistToPointKept;
                for (int i = 0; i < inds.Length; i++)
                {
                    inds[i].fitness += Math.Sqrt(inds[i].DistanceToClosestPrefered) * factor;
                }
            }


            #endregion
        }
        #endregion




        /// <summary>
        /// Performs a deep copy of the pool
        /// </summary>
        /// <param name="orig">list of solutions being copied</param>
        /// <returns>deep copy of the list</returns>
        public List<OctoSolution> deepCopy(List<OctoSolution> orig)
        {
            List<OctoSolution>
                copy = new List<OctoSolution>();
            if (orig != null)
            {
                foreach (OctoSolution os in orig)
                {
                    copy.Add(os.DeepCopy());
                }
            }
            return copy;
        }


        #region sorting and comparing stuff for sparsity, fitness, and objective values
        /// <summary>
        /// Sorts the individuals in the given archive using CompareFitness
        /// </summary>
        /// <param name="inds">individuals of the archive, being sorted</param>
        private void Sort(List<OctoSolution> inds)
        {
            System.Comparison<OctoSolution> compFit =
                new System.Comparison<OctoSolution>(CompareFitness);
            inds.Sort(compFit);
        }

        /// <summary>
        /// Compares the fitnesses of two individuals
        /// </summary>
        /// <param name="a">the first individual</param>
        /// <param name="b">the second individual</param>
        /// <returns>simply the result of fitness.CompareTo</returns>
        private static int CompareFitness(OctoSolution a, OctoSolution b)
        {
            return a.fitness.CompareTo(b.fitness);
        }

        /// <summary>
        /// compare sparsities
        /// </summary>
        /// <param name="a">first solution</param>
        /// <param name="b">second solution</param>
        /// <returns>relative result of "relative goodness"</returns>
        private static int CompareSparsity(OctoSolution a, OctoSolution b)
        {
            return a.sparsity.CompareTo(b.sparsity);
        }

        /// <summary>
        /// compare the first objective values
        /// </summary>
        /// <param name="a">first solution</param>
        /// <param name="b">second solution</param>
        /// <returns>relative result of "relative goodness"</returns>
        private static int CompareObjective0(OctoSolution a, OctoSolution b)
        {
            return a.Objectives[0].value.CompareTo(
                b.Objectives[0].value);
        }
        #endregion



        public List<OctoSolution> CullByDiversity(
            List<OctoSolution> pool)
        {
            List<OctoSolution> result =
                new List<OctoSolution>();
            return result;
        }




        /// <summary>
        /// Builds the SPEA2 (the revised version) archive which stores 'alpha' 
        /// number individuals
        /// </summary>
        /// <param name="oldInds">pool of individuals (most probably a mix 
        /// of previous archive and old individuals</param>
        /// <param name="nonFront">receives the dominated individuals</param>
        /// <param name="front">receives a copy of the non-dominated individuals</param>
        /// <param name="alpha">size of archive</param>
        /// <param name="prefs">clustering point set, artifact from COMBO NSGA approach</param>
        /// <param name="prefWeight">another artifact from COMBO</param>
        /// <returns></returns>
        public List<OctoSolution> BuildSPEA2Archive(
            OctoSolution[] oldInds,
            ref List<OctoSolution> nonFront,
            ref List<OctoSolution> front,
            int alpha,
            List<OctoSolution> prefs = null,
            double prefWeight = 0.1)
        {
            List<OctoSolution> _inds =
                new List<OctoSolution>();

            PartitionIntoParetoFront(
                oldInds, ref _inds,
                ref nonFront);

            // front receives deep copies, so pruning or reordering _inds below does not touch what
            // the caller gets back as front.
            front = deepCopy(_inds);

            int count_pareto = _inds.Count;

            // if number of non-dominated solutions 
            // that are pareto-efficient 
            // are less than alpha, add dominated but less 
            // dominated solutions as well
            if (count_pareto < alpha)
            {
                // nonFront is sorted by ascending fitness, so the least dominated fill the archive
                // first. fitness has to be computed before this call.
                Sort(nonFront);
                for (
                    int i = 0, n = alpha - count_pareto;
                    i < n; i++)
                {
                    // If nonFront is shorter than the shortfall, the archive stays below alpha.
                    if (i < nonFront.Count)
                    {
                        _inds.Add(nonFront[i]);
                        count_pareto++;
                    }
                }
            }

            List<int>
                fuckers = new List<int>();
            // if number of non-dominated solutions selected 
            // are more than alpha, prune the archive
            if (count_pareto > alpha)
            {
                while (count_pareto > alpha)
                {
                    int iMin = 0, jMin = 0;


                    // prune middle solutions from array
                    System.Diagnostics.Stopwatch s_np = new System.Diagnostics.Stopwatch();
                    s_np.Start();

                    // Normalisation is redone on every pass because removing an extreme solution
                    // can change the min and max.
                    List<List<double>> _indsNormalized = new List<List<double>>();

                    // find minimum and maximum values from the entire 
                    // front data set
                    int objsize = _inds[0].Objectives.Count;
                    double[] maxObjVal = new double[objsize];
                    double[] minObjVal = new double[objsize];
                    for (
                        int i = 0;
                        i < objsize; i++)
                    {
                        maxObjVal[i] = double.NegativeInfinity;
                        minObjVal[i] = double.PositiveInfinity;
                    }

                    foreach (
                        OctoSolution ind in _inds)
                    {
                        _indsNormalized.Add(ind.getObjList());
                        for (int i = 0;
                            i < objsize; i++)
                        {
                            maxObjVal[i] = Math.Max(
                                ind.Objectives[i].value, maxObjVal[i]);
                            minObjVal[i] = Math.Min(
                                ind.Objectives[i].value, minObjVal[i]);
                        }
                    }

                    // normalize the front
                    foreach (
                        List<double> De in _indsNormalized)
                    {
                        for (int i = 0;
                            i < objsize; i++)
                        {
                            // Each objective is mapped to [0, 1] over the current archive.
                            // Example: min 2, max 6, value 5 gives 0.75.
                            De[i] = (De[i] - minObjVal[i])
                                / (maxObjVal[i] - minObjVal[i]);
                        }
                    }
                    s_np.Stop();

                    #region delete duplicates
                    // Duplicates are removed first. The nearest-neighbour step below only runs in
                    // a pass where none were found.
                    List<int> killmepls = getDuplicateObjectives(_indsNormalized);
                    foreach (int djq in killmepls)
                    {
                        _inds.RemoveAt(djq);
                        count_pareto--;
                    }
                    #endregion

                    #region delete nearest neighbours nearest neighbours
                    // now test against criterion spaces without duplicates 
                    // to find out which solutions are too close together here 
                    // consider the nearest neighbours with which a decision point 
                    // possesses in the criterion space AND the energy expenditure 
                    // to produce these
                    if (killmepls.Count <= 0)
                    {
                        List<int> deletables = new List<int>();
                        // With 2 requested, getNN asks the tree for 3 points, so that after the
                        // point itself is dropped, index [0] is the nearest neighbour and [1] the
                        // second nearest.
                        List<List<int>> nearestNeighbor = getNN(
                            _indsNormalized, _indsNormalized,
                            2, ref deletables);

                        #region delete these from the main arrays
                        deletables.Sort();
                        deletables.Reverse();
                        foreach (int deletable in deletables)
                        {
                            _inds.RemoveAt(deletable);
                            count_pareto--;
                        }
                        #endregion

                        #region make the belly's up
                        if (deletables.Count <= 0)
                        {
                            // An empty neighbour list means there is nothing left to compare
                            // against. Returning here keeps the while loop from spinning without
                            // removing anything.
                            if (nearestNeighbor[0].Count == 0)
                            {
                                return _inds;
                            }
                            try
                            {
                                int sumTest = 0;
                                foreach (
                                    List<int> ncip in nearestNeighbor)
                                {
                                    sumTest += ncip.Count();
                                }
                                // find individual with greatest crowding distance
                                double minDist = double.MaxValue; // H2
                                int cnt = 0;
                                // Picks the pair with the smallest squared normalised distance.
                                // With preference points, the distance is scaled by 2 /
                                // (prefWeight + distance to the closest preferred point).
                                foreach (List<int> NCz in nearestNeighbor)
                                {
                                    double dist;
                                    if (prefs == null || prefs.Count == 0)
                                    {
                                        dist =
                                            SumPoweredDistanceNormalized(
                                            _inds[cnt].getObjArray(),
                                            _inds[NCz[0]].getObjArray(),
                                            minObjVal,
                                            maxObjVal,
                                            2.0);
                                    }
                                    else
                                    {
                                        dist =
                                           SumPoweredDistanceNormalized(
                                           _inds[cnt].getObjArray(),
                                           _inds[NCz[0]].getObjArray(),
                                           minObjVal,
                                           maxObjVal,
                                           2.0)
                                           * 2.0
                                           / (prefWeight
                                               + _inds[cnt].DistanceToClosestPrefered);
                                    }
                                    if (dist < minDist)
                                    {
                                        minDist = dist; // H2
                                        iMin = cnt;
                                        jMin = NCz[0];
                                    }
                                    cnt++;
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // test again for crowding distance       
                            double testiii = SumPoweredDistanceNormalized(
                                    _inds[nearestNeighbor[iMin][1]].getObjArray(),
                                    _inds[iMin].getObjArray(),
                                    minObjVal,
                                    maxObjVal,
                                    2.0);
                            double testiv =
                                SumPoweredDistanceNormalized(
                                _inds[nearestNeighbor[jMin][1]].getObjArray(),
                                _inds[jMin].getObjArray(),
                                minObjVal,
                                maxObjVal,
                                2.0);
                            // Of the closest pair, the member whose second-nearest neighbour is
                            // closer sits in the more crowded spot. That member is the one
                            // removed.
                            if (testiii > testiv)
                            {
                                iMin = jMin;
                            }

                            // Same move-last-into-slot removal as Yank, so the order of _inds
                            // changes.
                            _inds[iMin] = _inds[_inds.Count - 1];
                            _inds.RemoveAt(_inds.Count - 1);
                            fuckers.Add(iMin);
                            count_pareto--;
                        }
                        #endregion
                    }
                    #endregion
                }
            }

            return _inds;
        }

        /// <summary>
        /// Calculates the SOrted sum of the distances between the parameter 
        /// 'ind'and each individual in 'inds'.
        /// Distances are just calculated wrt objective space
        /// and parameter arrays are expected to be normalized.
        /// </summary>
        /// <param name="ind">given individual</param>
        /// <param name="inds">other individuals</param>
        /// <param name="minObjVals">normalization data</param>
        /// <param name="maxObjVals">normalization data</param>
        /// <returns></returns>
        public double[] CalculateDistancesFromIndividual(
            OctoSolution ind,
            OctoSolution[] inds,
            double[] minObjVals,
            double[] maxObjVals)
        {
            double[] distances = new double[inds.Length];
            for (int i = 0; i < inds.Length; i++)
            {
                distances[i] = SumPoweredDistanceNormalized(
                   ind.getObjArray(),
                   inds[i].getObjArray(),
                   minObjVals,
                   maxObjVals,
                   2.0);
            }
            // Sorted ascending, so distances[0] is the distance to the nearest member of inds.
            Array.Sort(distances);
            return distances;
        }



        /// <summary>
        /// Calculates a matrix of distances between each individual. The 
        /// values are just compared wrt objective space.
        /// </summary>
        /// <param name="inds">array of individuals, being compared
        /// by their objective values</param>
        /// <returns>array describing the distance of each individual to 
        /// each other individual</returns>
        public double[][] CalculateDistances(
            OctoSolution[] inds,
            ref double[] minObjVals,
            ref double[] maxObjVals)
        {
            System.Diagnostics.Stopwatch
                s_dist = new System.Diagnostics.Stopwatch();
            s_dist.Start();

            List<List<double>> indsNormalized = new List<List<double>>();

            // find minimum and maximum values from the entire 
            // front data set 
            int objsize = inds[0].Objectives.Count;
            for (int i = 0; i < objsize; i++)
            {
                maxObjVals[i] = double.NegativeInfinity;
                minObjVals[i] = double.PositiveInfinity;
            }

            foreach (OctoSolution ind in inds)
            {
                indsNormalized.Add(ind.getObjList());
                for (int i = 0;
                    i < objsize; i++)
                {
                    maxObjVals[i] = Math.Max(
                        ind.Objectives[i].value, maxObjVals[i]);
                    minObjVals[i] = Math.Min(
                        ind.Objectives[i].value, minObjVals[i]);
                }
            }

            // normalize the front
            foreach (List<double> De in indsNormalized)
            {
                for (int i = 0;
                    i < objsize; i++)
                {
                    De[i] = (De[i] - minObjVals[i])
                        / (maxObjVals[i] - minObjVals[i]);
                }
            }
            s_dist.Stop();

            // create distance matrix
            double[][] distances = new double[inds.Length][];
            for (int i = 0; i < inds.Length; i++)
            {
                distances[i] = new double[inds.Length];
            }

            for (int i = 0; i < inds.Length; i++)
            {
                distances[i][i] = 0.0;

                for (int j = i + 1; j < inds.Length; j++)
                {
                    // The matrix is symmetric with a zero diagonal, so each pair is computed once.
                    // Entries are squared Euclidean distances in normalised objective space.
                    distances[j][i]
                        = distances[i][j]
                        = this.SumPoweredDistance(
                            indsNormalized[j].ToArray(),
                            indsNormalized[i].ToArray(),
                            2.0);
                }
            }
            return distances;
        }

        /// <summary>
        /// Removes Duplicates from the pool. Depending on whether you are 
        /// interest in parameter-wise duplicates or objective-wise duplicates 
        /// you may set an argument accordingly.
        /// </summary>
        /// <param name="pool">list of OctoSolutions in which duplicates 
        /// are to be found and removed</param>
        /// <param name="tolerance">how near are two solutions to be 
        /// still discarded as duplicates</param>
        /// <param name="ObjectiveInsteadParameterSearch">whether you are 
        /// interested in parameter-wise or objective-wise duplicates</param>
        /// <returns>indices of the removed solutions</returns>
        public List<int>
            RemoveDuplicateSolutions(
            ref List<OctoSolution> pool,
            double tolerance,
            bool ObjectiveInsteadParameterSearch)
        {
            System.Diagnostics.Stopwatch
                   d_Remove = new System.Diagnostics.Stopwatch();
            try
            {
                d_Remove.Start();
                List<int> indcies = new List<int>();
                for (int i = 0;
                    i < pool.Count;
                    i++)
                {
                    for (int j = i;
                        j < pool.Count;
                        j++)
                    {
                        if (i == j) continue;
                        // Once i has been marked as a duplicate, it is not used to mark others.
                        if (indcies.Contains(i)) continue;
                        // differs becomes true when some component differs by more than tolerance.
                        // It stays false for a duplicate.
                        bool differs = false;
                        if (
                            ObjectiveInsteadParameterSearch
                            == false)
                        {

                            // Components are compared only over indices both solutions have. Extra
                            // entries on either side are ignored.
                            for (int k = 0;
                                k < pool[i].Parameters.Count;
                                k++)
                            {
                                if (
                                   k < pool[i].Parameters.Count
                                   && k < pool[j].Parameters.Count
                                   && Math.Abs(pool[i].Parameters[k].value
                                   - pool[j].Parameters[k].value)
                                   > tolerance)
                                {
                                    differs = true;
                                }
                            }
                        }
                        else
                        {
                            if (ObjectiveInsteadParameterSearch)
                            {
                                // seek for objective-based duplicates
                                for (int k = 0;
                                k < pool[i].Objectives.Count;
                                k++)
                                {
                                    if (
                                        k < pool[i].Objectives.Count
                                        && k < pool[j].Objectives.Count
                                       && Math.Abs(pool[i].Objectives[k].value
                                       - pool[j].Objectives[k].value)
                                       > tolerance)
                                    {
                                        differs = true;
                                    }
                                }
                            }
                        }

                        // if false, we have discovered a duplicate
                        if (differs == false)
                        {
                            indcies.Add(j);
                        }
                    }
                }





                // A solution can be marked by several earlier ones. Sorting and DeleteConsecutive
                // reduce the list to unique indices, which are then removed from highest to
                // lowest.
                indcies.Sort();
                List<int>
                    deleteIndices = DeleteConsecutive(indcies);

                deleteIndices.Reverse();
                foreach (int deletor in deleteIndices)
                {
                    if (pool.Count > deletor)
                        pool.RemoveAt(deletor);
                }
                return deleteIndices;
            }
            catch (Exception)
            {

            }
            // null is returned only when an exception escaped the search. An empty list means no
            // duplicates were found.
            return null;
        }






        #region pareto optimization
        /// <summary>
        /// Algorithm as described in the Paper introducing the SPEA2 algorithm.
        /// </summary>
        /// <param name="iOS">Incoming Solutions</param>
        /// <param name="front">Working memory, our current Pareto front</param>
        /// <param name="nonFront">Garbage collection</param>
        public void PartitionIntoParetoFront_lstVersion(
            List<OctoSolution> iOS,
            ref List<OctoSolution> front,
            ref List<OctoSolution> nonFront)
        {
            if (iOS.Count > 0)
            {
                front.Add(iOS[0]);
                for (int i = 1; i < iOS.Count; i++)
                {
                    // values to evaluate
                    OctoSolution newInd = iOS[i];

                    // if this individual is nondominated already
                    bool nonDominated = true;

                    #region looop over all individuals in current 
                    // pareto archive and check whether we are superior or not
                    int cnt_front = front.Count;
                    for (int j = 0; j < cnt_front; j++)
                    {
                        // other individual
                        OctoSolution curInd = front[j];

                        // an individual is dominated if there is 
                        // one in the archive, 
                        // which is greater or equal in all objective 
                        // functions and, additionally, 
                        // really is greater in at least 1 (but, well, 
                        // then it is dominating
                        // actually)
                        // this is decided by ParetoDominates
                        // Check if we are dominated
                        if (
                            ParetoDominates(
                            curInd.Objectives,
                            newInd.Objectives))
                        {
                            nonFront.Add(newInd);
                            nonDominated = false;
                            break;
                        }
                        // if we dominate
                        if (ParetoDominates(
                            newInd.Objectives,
                            curInd.Objectives))
                        {
                            // remove the other individual from our 
                            // pareto archive
                            Yank(j, front);

                            // decrease counter
                            cnt_front = cnt_front - 1;

                            // I am here assuming that this also works wth
                            // the for loop if decreasement
                            // actually is implemented in the for header
                            j = j - 1;

                            // now this less dominant individual could be used 
                            // as some 
                            // kind of seed-individual 
                            // to repopulate the space between 'seed'-individuals
                            // in regions of the pareto archive which are 
                            // crowded with solutions
                            nonFront.Add(curInd);
                        }
                    }
                    #endregion

                    // if current individual is nondominant we add it to our
                    // set of non-dominant individuals
                    if (nonDominated)
                    {
                        // we can add this new individual 
                        // in the middle of the array at any time
                        // as the individuals we have checked so 
                        // far do not dominate the individual we 
                        // are looking at currently (as guarenteed 
                        // by nonDominated=true). Further members of 
                        // the array might be removed by the individual we
                        // look at currently if it dominates them, 
                        // elsewise these further members might dominate the
                        // individuals we have looked at so far, already. Hence
                        // surely, the population remains non-dominant before
                        // and after adding this element.
                        // Further, all elements that have been compared have
                        // been non-dominant, too, before and after adding.
                        // The new element 
                        // hence has to be non-dominant as its
                        // predecessors 
                        front.Add(newInd);
                    }


                }
            }
        }
        #endregion



        #region dominance comparison in Objective Space
        /// <summary>
        /// check for pareto dominance in arrays of quality values.
        /// NOTE: Works only with objectives.
        /// </summary>
        /// <param name="setA">first bunch of operators</param>
        /// <param name="setB">second bunch of operators</param>
        /// <returns>true if A dominates B, meaning 
        /// one objective is equally as good as in setB and superior 
        /// in another </returns>
        public bool ParetoDominates(
            List<Objective> setA,
            List<Objective> setB)
        {
            bool found = false;
            for (int idx = 0; idx < setA.Count; idx++)
            {
                double scoreA = setA[idx].value;
                // ParetoDominates assumes minimisation. A dominates B only when no objective of A
                // is larger and at least one is strictly smaller. Equal vectors therefore dominate
                // neither way. The loop runs over setA.Count, so setB must have at least as many
                // objectives.
                double scoreB = setB[idx].value;
                if (scoreA < scoreB)
                {
                    found = true;
                }
                else
                {
                    if (scoreA > scoreB)
                    {
                        // One objective worse is enough to rule out dominance, so the scan stops
                        // early here.
                        return false;
                    }
                }
            }

            return found;
        }
        #endregion






        #region distance measures
        /// <summary>
        /// Returns the sum of the distances between two arrays of objectives.
        /// </summary>
        /// <param name="indA">The first individual indA.
        /// Does not need to be normalized.</param>
        /// <param name="indB">The second individual indB
        /// Does not need to be normalized.</param>
        /// <returns>the sum of all pairwise differences to the given power,
        /// between the two individuals being compared.</returns>
        public double SumPoweredDistance(double[] indA, double[] indB, double pow)
        {
            double sumA = 0.0;
            for (int i = 0; i < indA.Length; i++)
            {
                double dist = Math.Abs(indA[i] - indB[i]);
                // With pow 2 this is the squared Euclidean distance. The square root is never
                // taken.
                sumA += Math.Pow(dist, pow);
            }
            return sumA;
        }

        /// <summary>
        /// Returns the sum of the distances between two arrays of objectives.
        /// </summary>
        /// <param name="indA">The first individual indA</param>
        /// <param name="indB">The second individual indB</param>
        /// <param name="minObjVals">The minimum potential objective values
        /// for all objectives for normalization.</param>
        /// <param name="maxObjVals">The maximum potential objective values
        /// for all objectives for normalization.</param>
        /// <returns>the sum of all pairwise differences to the given power,
        /// between the two individuals being compared.</returns>
        public double SumPoweredDistanceNormalized(
            double[] indA, double[] indB,
            double[] minObjVals, double[] maxObjVals,
            double pow)
        {
            double sumA = 0.0;
            for (int i = 0; i < indA.Length; i++)
            {
                // Subtracting the minimum cancels out, so each term is (a - b) / (max - min). With
                // pow 2 the sign does not matter.
                double dist = (indA[i] - minObjVals[i])
                    / (maxObjVals[i] - minObjVals[i])
                    - (indB[i] - minObjVals[i])
                    / (maxObjVals[i] - minObjVals[i]);
                sumA += Math.Pow(dist, pow);
            }
            return sumA;
        }
        #endregion






        #region Parameter Diversity Objective Generate

        /// <summary>
        /// Calculates for each individual in the pool a parameter-wise 
        /// diversity objective. The diversity objective is given 
        /// as the negative sum of the nearest neighbour distances of each 
        /// individual. It is computed using a power of 2.
        /// </summary>
        /// <param name="pool">pool of solutions to investigate,
        /// solutions needs to have same size for the parameter array</param>
        /// <param name="power">numeric power to compute between two 
        /// parameter arrays</param>
        /// <param name="range">percentage value how far we search
        /// for a nearest neighbour. value between [0, 1[</param>
        public void
            ComputeParameterDiversityObjective(
            ref List<OctoSolution> pool,
            double power = 2.0, double range = 0.5)
        {
            if (pool == null) return;
            if (pool.Count == 0) return;

            #region get NN
            // maximize MD = sum of distances between the set and the rest of 
            // the population were the set consists of the NN objs


            // generate list of parameter values of pool
            List<List<double>>
                poolParameters = new List<List<double>>();
            List<List<double>>
                poolParameters2 = new List<List<double>>();
            foreach (OctoSolution ind in pool)
            {
                poolParameters.Add(
                    ind.getParameterList());
            }

            // generate list of parameter values of pool
            poolParameters2 = new List<List<double>>();
            foreach (OctoSolution ind in pool)
            {
                poolParameters2.Add(
                    ind.getParameterList());
            }


            // get nearest neighbours for all individuals 
            // in both populations
            List<int>
                removeIndices = new List<int>();
            // The neighbour count is n * range, clamped to [1, n - 1]. Example: 20 solutions with
            // range 0.5 gives 10. A single solution gives 0, and after self-exclusion its list is
            // empty.
            List<List<int>>
                dataNN = getNN(
                poolParameters, poolParameters2,
                (int)Math.Min(
                Math.Max(poolParameters2.Count
                * range, 1.0),
                poolParameters2.Count - 1)
                , ref removeIndices);

            removeIndices.Sort();
            removeIndices.Reverse();
            foreach (int Zigomatik in removeIndices)
            {
                poolParameters2.RemoveAt(Zigomatik);
            }
            #endregion





            int dzzze = 0;
            foreach (List<int> bruh in dataNN)
            {
                double distToIgnore = 0.0;
                for (int i = 0;
                    i < bruh.Count;
                    i++)
                {
                    // The squared parameter distance to each neighbour is summed. Larger sums mean
                    // a more isolated solution.
                    distToIgnore +=
                        SumPoweredDistance(
                        pool[dzzze].getParameterArray(),
                        pool[bruh[i]].getParameterArray(),
                        power);
                }
                int indexOfNeWDiversityObjective = -1;
                for (int i = 0;
                    i < pool[dzzze].Objectives.Count;
                    i++)
                {
                    // The objective is looked up by name. If several match, the last one is
                    // updated, and one is added only if none exists.
                    if (pool[dzzze].Objectives[i].Name
                        == "Genetic Diversity")
                        indexOfNeWDiversityObjective = i;
                }
                if (indexOfNeWDiversityObjective == -1)
                {
                    // The sum is stored negated, so minimising this objective favours solutions
                    // that are farther from their neighbours.
                    pool[dzzze].Objectives.
                       Add(new Objective(
                        -distToIgnore, "Genetic Diversity"));
                }
                else
                {
                    pool[dzzze].Objectives[
                        indexOfNeWDiversityObjective].value
                        = -distToIgnore;
                }

                dzzze++;
            }
        }
        #endregion


        #region nn and pareto archives in arrays form
        /// <summary>
        /// Takes two matrices and computes the nearest neighbours of 
        /// each vector of the one matrix considering the other matrix.
        /// NOTE: Matrices have to be of same dimension.
        /// </summary>
        /// <param name="set">List of data for which we want to 
        /// have nearest neighboures</param>
        /// <param name="cloud">List of data which will be taken to 
        /// answer the nearest neighbourhood query of the other list</param>
        /// <param name="numNN">number of nearest neighbours to search for</param>
        /// <returns>indices</returns>
        public List<List<int>>
            MD_NN(
            List<List<double>> set,
            List<List<double>> cloud,
            int numNN)
        {


            #region check whether set and cloud are valid
            if (set == null) return null;
            if (set.Count == 0) return null;

            if (cloud == null) return null;
            if (cloud.Count == 0) return null;
            #endregion

            List<int>
                removeIndices = new List<int>();
            List<List<int>> data = getNN(
                set, cloud, Math.Min(
                cloud.Count, numNN), ref removeIndices);


            #region delete potentially duplicated rows from clouddata
            removeIndices.Sort();
            removeIndices.Reverse();
            foreach (int remoque in removeIndices)
            {
                // The rows are removed in descending order. The indices in data still refer to
                // cloud as it was before this removal.
                cloud.RemoveAt(remoque);
            }
            #endregion

            return data;
        }


        /// <summary>
        /// Takes list of list of doubles as 2dim-matrices as input 
        /// and computes the k-nearest-neighbourhood of each individual
        /// in the two given matrices.
        /// NOTE: Matrices have to be of same dimension.
        /// </summary>
        /// <param name="in_set">List of data for which we want to have nearest 
        /// neighboures</param>
        /// <param name="in_cloud">List of data which will be taken to 
        /// answer the nearest neighbourhood query of the other list</param>
        /// <param name="NN">Number of nearest neighours to search for.</param>
        /// <returns>indices</returns>
        private List<List<int>>
            getNN(
            List<List<double>> in_set,
            List<List<double>> in_cloud,
            int NN, ref List<int> failedInCloud)
        {
            #region copy data into matrices
            int d0 = in_set.Count;
            int d1 = in_cloud.Count;
            int dim = -1;
            if (d0 > 0) dim = in_set[0].Count;
            // One extra neighbour is requested because the query point is usually in the cloud and
            // comes back as its own nearest neighbour.
            NN++;
            #endregion

            #region prepare all needed data for knn query
            KDTreeDLL.KDTree KDT = new KDTreeDLL.KDTree(dim);

            int cnt = 0;
            foreach (List<double> xp in in_cloud)
            {
                try
                {
                    double[] objectives = xp.ToArray();
                    // Cloud rows are stored with their list index, so the returned neighbours are
                    // indices into in_cloud.
                    KDT.insert(objectives, cnt);
                }
                catch
                {
                    // Rows the tree rejects are reported by cloud index. Callers remove them after
                    // the query, so the returned indices still refer to the unmodified cloud.
                    failedInCloud.Add(cnt);
                }
                cnt++;
            }
            #endregion

            #region conduct knn queries and safe results
            List<List<int>> NNlist = new List<List<int>>();

            for (int i = 0; i < d0; i++)
            {
                double[] objectives = in_set[i].ToArray();

                // nearest neighbours
                Object[] nn = new object[0];
                try
                {
                    nn = KDT.nearest(objectives, NN);
                }
                catch
                {
                }

                // questionable still, query size is network size + 1 
                // because we might receive the own nn!
                // if we drop the own node, we will still have network size-1 
                // connections!
                List<int> nearestNeighbors = new List<int>();
                for (int j = 0; j < nn.Length; j++)
                {
                    int indClo = (int)nn[j];
                    // The point itself (same index and same coordinates) is skipped, and no more than the
                    // requested number of neighbours is kept.
                    if ((i != indClo || !in_cloud[indClo].SequenceEqual(in_set[i])) && nearestNeighbors.Count < NN - 1)// neglect self
                    {
                        nearestNeighbors.Add(indClo);
                    }
                }
                NNlist.Add(nearestNeighbors);
            }
            #endregion
            return NNlist;
        }
        #endregion










        #region Generic List Stuff
        /// <summary>
        /// Removes the element at the given index and puts the last
        /// element at the empty index. This should be much performance friendlier
        /// than RemoveAt or simple Remove of a List Instance in case the index or item is unknown
        /// </summary>
        /// <param name="index">index of element to be removed</param>
        /// <param name="list">list source for removal</param>
        public void Yank(int index, List<OctoSolution> list)
        {
            // The last element is moved into the freed slot, so list order is not preserved. After
            // the call, the item that used to be last sits at index. Removal is O(1) because
            // nothing has to shift.
            int toRemove = list.Count;
            list[index] = list[toRemove - 1];
            list.RemoveAt(toRemove - 1);
        }
        #endregion


        #region OrderStatistics
        /// <summary>
        /// Returns the kth element of the given array.
        /// This should not move the array itself
        /// </summary>
        /// <param name="array">The array of numbers</param>
        /// <param name="kth">The k'th element that we want to order with</param>
        /// <param name="rng"></param>
        /// <returns>the kth element of the given array</returns>
        private static double OrderStatistics(
            double[] array, int kth, System.Random rng)
        {
            // kth is 1-based: kth = 1 returns the minimum. RandomizedSelect partitions the array
            // in place, so the caller's array comes back reordered.
            return RandomizedSelect(array, 0, array.Length - 1, kth, rng);
        }

        private static double RandomizedSelect(
            double[] array, int p, int r,
            int i, System.Random rng)
        {
            if (p == r)
                return array[p];
            int q = RandomizedPartition(array, p, r, rng);
            int k = q - p + 1;
            // k counts the elements in array[p..q], which the partition left at or below the
            // pivot. The search recurses into whichever side holds the i-th smallest, and i is
            // shifted by k when it goes right.
            if (i <= k) //the 'Magic' to access the k'th element of the array.
                return RandomizedSelect(array, p, q, i, rng);
            else
                return RandomizedSelect(array, q + 1, r, i - k, rng);
        }

        private static int RandomizedPartition(
            double[] array, int p, int r,
            System.Random rng)
        {
            int i;
            //The interval is p to r inclusive.  rng.NextDouble() is either 0.0 or something
            //greater than that but less than 1.0.
            i = (int)((rng.NextDouble() * (r - p + 1)) + p);
            double swap = array[i];
            array[i] = array[p];
            array[p] = swap;

            return Partition(array, p, r);
        }

        private static int Partition(
            double[] array, int p, int r)
        {
            // Hoare-style partition. On return, every element in p..z is <= key and every element
            // in z+1..r is >= key. The pivot is not necessarily at z.
            double key = array[p];
            int j = p - 1;
            int z = r + 1;
            while (true)
            {
                // repeat
                //     z = z-1
                //until a[z] <= key
                do
                {
                    z--;
                }
                while (array[z] > key);

                // repeat
                //     j = j+1
                // until a[j] >= key
                do
                {
                    j++;
                }
                while (array[j] < key);
                // if (j < z)
                //     swap A[j] <-> A[z]
                if (j < z)
                {
                    double swap = array[j];
                    array[j] = array[z];
                    array[z] = swap;
                }
                else
                {
                    return z;
                }
            }
        }
        #endregion



        #region Array Manipulation
        /// <summary>
        /// removes all duplicate consecutive numbers in a sorted 
        /// list of integers
        /// </summary>
        /// <param name="lst">list, being cleaned</param>
        /// <returns>list of unique integers</returns>
        public List<int> DeleteConsecutive(List<int> lst)
        {
            List<int> result = new List<int>();
            if (lst.Count == 0) return result;
            // The input must already be sorted. Example: [1, 1, 2, 5, 5] gives [1, 2, 5]. Only
            // adjacent repeats are collapsed.
            int curVal = lst[0];
            result.Add(lst[0]);
            for (int i = 1; i < lst.Count; i++)
            {
                if (lst[i] != curVal)
                {
                    result.Add(lst[i]);
                }
                curVal = lst[i];
            }
            return result;
        }
        #endregion



        #region normalize and put back in domain
        /// <summary>
        /// transforms a normalized front back into the domain [from, to]
        /// </summary>
        /// <param name="normFront">normalized front whose normalized values 
        /// are to be transformed in another domain</param>
        /// <param name="from">lower bound</param>
        /// <param name="to">upper bound</param>
        /// <returns>double[][]</returns>
        public double[][] getFrontInDomain(
            double[][] normFront, double from, double to)
        {
            double[][] transFront = new double[normFront.Length][];

            for (int i = 0; i < normFront.Length; i++)
            {
                transFront[i] = new double[normFront[i].Length];

                for (int j = 0;
                    j < normFront[i].Length; j++)
                {
                    double denormFactor = to - from;
                    // Maps [0, 1] onto [from, to]. Example: from -1, to 1, value 0.25 gives -0.5.
                    transFront[i][j] = normFront[i][j]
                        * denormFactor + from;
                }
            }
            return transFront;
        }



        /// <summary>
        /// normalize a front so that all objective values are within [0,1]
        /// </summary>
        /// <param name="front">front being normalized</param>
        /// <param name="maximumValue">max objective value of objective</param>
        /// <param name="minimumValue">min objective value of objective</param>
        /// <returns>double[][]</returns>
        public double[][] getNormalizedFront(
            double[][] front,
            double[] maximumValue,
            double[] minimumValue)
        {
            double[][] normFront = new double[front.Length][];

            for (int i = 0; i < front.Length; i++)
            {
                normFront[i] = new double[front[i].Length];

                for (int j = 0;
                    j < front[i].Length; j++)
                {
                    // An objective with no spread is left at its raw value instead of dividing by
                    // zero.
                    if (maximumValue[j] - minimumValue[j] == 0)
                    {
                        normFront[i][j] = front[i][j];
                    }
                    else
                    {
                        normFront[i][j] = (front[i][j]
                            - minimumValue[j])
                            / (maximumValue[j] - minimumValue[j]);
                    }
                }
            }
            return normFront;
        }
        #endregion






        #region parameter<-> objective data model handling

        /// <summary>
        /// Checks whether all elements of the pool 
        /// have a similar number of objectives
        /// </summary>
        /// <param name="pool">pool of heterogene solutions</param>
        /// <returns>boolean</returns>
        public bool hasPoolSameNumberOfObjectives(List<OctoSolution> pool)
        {
            if (pool == null) return false;

            if (pool.Count == 0) return false;

            // Only the objective count is compared, not the objective names.
            int dim = pool[0].Objectives.Count;
            foreach (OctoSolution ind in pool)
            {
                if (ind.Objectives.Count != dim) return false;
            }
            return true;
        }

        #region selector routine
        /// <summary>
        /// chooses one of N individuals with probability P
        /// </summary>
        /// <param name="pool">genepool</param>
        /// <param name="rounds">number of the simulated 1v1 matches
        /// which take place</param>
        /// <param name="r">reference to random number generator
        /// for one seed variable</param>
        /// <returns>mama's best childs</returns>
        public int ParetoTournamentSelection(
            System.Collections.Generic.List<OctoSolution> pool,
            int rounds, Random r)
        {
            // index var, which is reused to save new best
            int i = 0;

            // index var, which is used to test for something new
            int j = 0;

            // var about which champion we are talking
            i = (int)(r.NextDouble() * pool.Count());

            // this is the amount of 'rounds' taken in every tournament, 
            for (int round = 0; round < rounds; round++)
            {
                j = (int)(r.NextDouble() * pool.Count());

                // The challenger replaces the champion only when it Pareto-dominates it. Mutually
                // non-dominated challengers leave the champion in place.
                if (this.ParetoDominates(
                    pool[j].Objectives,
                    pool[i].Objectives) == true)
                {
                    i = j;
                }
            }
            return i;
        }

        /// <summary>
        /// chooses one of N individuals with probability P
        /// </summary>
        /// <param name="pool">genepool</param>
        /// <param name="rounds">number of the simulated 1v1 matches
        /// which take place</param>
        /// <param name="r">reference to random number generator
        /// for one seed variable</param>
        /// <returns>mama's best childs</returns>
        public int ParetoTournamentSelectionSingleObj(
            System.Collections.Generic.List<OctoSolution> pool,
            int rounds, Random r)
        {
            // index var, which is reused to save new best
            int i = 0;

            // index var, which is used to test for something new
            int j = 0;

            // var about which champion we are talking
            i = (int)(r.NextDouble() * pool.Count());

            // this is the amount of 'rounds' taken in every tournament, 
            for (int round = 0; round < rounds; round++)
            {
                j = (int)(r.NextDouble() * pool.Count());

                // Single-objective variant: a smaller first objective wins, matching the
                // minimisation used by ParetoDominates.
                if (pool[j].Objectives[0].value <
                    pool[i].Objectives[0].value)
                {
                    i = j;
                }
            }
            return i;
        }

        #endregion
        #endregion


        #region pareto sorting algorithms

        /// <summary>
        /// sorts non-dominated solutions into the front list,
        /// the dominated solutions into nonFront
        /// </summary>
        /// <param name="inds">array of solutions to sort</param>
        /// <param name="front">output, working memory, current pareto 
        /// front set</param>
        /// <param name="nonFront">garbage collection bin</param>
        public void PartitionIntoParetoFront(
            OctoSolution[] inds,
            ref List<OctoSolution> front,
            ref List<OctoSolution> nonFront)
        {
            #region check whether population and necessary bins are even existent
            // all or at least existing variables
            if (inds == null) return;
            if (inds.Length == 0) return;
            if (front == null) front = new List<OctoSolution>();
            if (nonFront == null) nonFront = new List<OctoSolution>();
            #endregion

            // for more than one element
            // for less than one element
            if (inds.Length > 1)
            {
                // The first individual seeds the front unchecked. Any later individual that
                // dominates it will Yank it out.
                front.Add(inds[0]);

                // iterate over all elements
                for (int i = 1; i < inds.Length; i++)
                {
                    OctoSolution newInd = inds[i];
                    // Individuals without objectives, other than inds[0], go into neither front
                    // nor nonFront. They drop out of both outputs.
                    if (newInd.Objectives.Count > 0)
                    {
                        // check if in each loop the new individual is a
                        // non dominant solution
                        bool nonDominated = true;
                        int cnt_front = front.Count;
                        for (int j = 0; j < cnt_front; j++)
                        {
                            OctoSolution curInd = front[j];
                            // if the current individual inside the front
                            // is worthy to compare  
                            if (curInd.Objectives.Count > 0)
                            {
                                // if the current individual dominates the
                                // new one stop comparing this new individual
                                // because we are not  interested in dominant
                                // solutions and add this new individual to
                                // the non front set (the bad ones) if its
                                // not NULL
                                if (this.ParetoDominates(
                                    curInd.Objectives, newInd.Objectives))
                                {
                                    if (nonFront != null)
                                    {
                                        nonFront.Add(newInd);
                                    }
                                    nonDominated = false;
                                    break;
                                }

                                // if the new individual dominates an
                                // individual in the front, the individual
                                // in the front is not a part of the Pareto
                                // optimality set any more, so remove it and
                                // put it into the non front set
                                if (this.ParetoDominates(
                                    newInd.Objectives, curInd.Objectives))
                                {
                                    // Yank moves the last front member into slot j. Lowering j and
                                    // cnt_front makes the next pass check that moved member, and
                                    // keeps the scan inside the shortened list.
                                    this.Yank(j, front);

                                    cnt_front = cnt_front - 1;
                                    // I am here assuming that this also works wth
                                    // the for loop if decreasement
                                    // actually is implemented in the for header
                                    j = j - 1;

                                    if (nonFront != null)
                                    {
                                        nonFront.Add(curInd);
                                    }
                                }
                            }
                        }
                        // if the new individual is a non dominant solution
                        // it has to be added to the front set
                        if (nonDominated)
                        {
                            // A candidate that survived the scan is not dominated by any remaining
                            // front member. Members it dominated have already been moved to
                            // nonFront, so the front stays mutually non-dominated.
                            front.Add(newInd);
                        }
                    }


                }
            }
            else
            {
                front.Add(inds[0]);
            }
        }
        #endregion


        #region nsga sorting
        /// <summary>
        /// Performs normal non-dominating sorting as it was done in the 'normal' 
        /// NSGA
        /// </summary>
        /// <param name="inds"></param>
        /// <returns></returns>
        public List<List<OctoSolution>>
            PartitionIntoRanks(OctoSolution[] inds)
        {
            List<List<OctoSolution>> rankList =
                new List<List<OctoSolution>>();

            // Each pass peels off one non-dominated layer and feeds the dominated rest back in. A
            // non-empty input always yields a non-empty front, so the loop ends. rankList[0] is
            // the best rank.
            while (inds.Length != 0)
            {
                List<OctoSolution> front =
                    new List<OctoSolution>();

                List<OctoSolution> nonFront =
                    new List<OctoSolution>();

                // calc pareto layer
                PartitionIntoParetoFront(
                    inds, ref front, ref nonFront);

                // inds are not the pareto layer
                inds = nonFront.ToArray();

                // save rank
                rankList.Add(front);
            }

            return rankList;
        }
        #endregion


        #region mutation ideas

        /// <summary>
        /// Performs a polynomial mutation on an individual.
        /// </summary>
        /// <param name="random">The RNG</param>
        /// <param name="ind_">The individual being mutated</param>
        /// <param name="Rate_">The rate of mutation.</param>
        /// <param name="Probability">The probability of mutation.</param>
        /// <param name="alternativePolynomialVersion">whether the alternative 
        /// polynomial terms are used</param>
        /// <param name="mutationIsBounded">whether the mutated value has to 
        /// stay within [min, max]</param>
        /// <param name="min">lower bound of the domain</param>
        /// <param name="max">upper bound of the domain</param>
        public void PolynomialMutate(
            System.Random random,
            ref OctoSolution ind_,
            double Rate_,
            double Probability,
            bool alternativePolynomialVersion,
            bool mutationIsBounded,
            double min,
            double max)
        {
            List<Gene> ind = ind_.Parameters;
            // nm = 100 * (1 - Rate_). A rate of 0.9 gives nm = 10, and smaller rates give larger
            // nm, which keeps offspring nearer the current value.
            double nm = 100.0 * (1.0 - Rate_);

            for (int i = 0; i < ind.Count; i++)
            {
                if (random.NextDouble() <= Probability)
                {
                    double yd;
                    double y = yd = ind[i].value;

                    // cap on the number of trials
                    int maxTrials = 1000;

                    double yl = min;
                    double yu = max;
                    // distLower and distUpper are the relative distances from the value to the
                    // bounds. Example: min 0, max 10, value 2 gives 0.2 and 0.8.
                    double distLower = (yd - yl) / (yu - yl);
                    double distUpper = (yu - yd) / (yu - yl);

                    #region find domain borders for mutator
                    int cntr = 0;
                    for (; cntr < maxTrials || maxTrials == 0; cntr++)
                    {
                        double rand = random.NextDouble();
                        double mut_pow = 1.0 / (
                            (double)nm + 1.0);
                        double deltaQ;
                        if (rand <= 0.5)
                        {
                            double deltaL = 1.0 - distLower;
                            double d = 2.0 * rand
                                + (alternativePolynomialVersion ?
                                (1.0 - 2.0 * rand)
                                * Math.Pow(deltaL, (double)nm+1.0):
                                0.0);
                            deltaQ = (double)Math.Pow((double)d, mut_pow) - 1.0;
                        }
                        else
                        {
                            double deltaU = 1.0 - distUpper;
                            double d = 2.0 * (1.0 - rand)
                                + (alternativePolynomialVersion ? 2.0 * (rand - 0.5)
                                * (double)Math.Pow(
                                (double)deltaU, (double)nm + 1.0) : 0.0);
                            deltaQ = 1.0 - (double)Math.Pow(
                                (double)d, (double)mut_pow);
                        }

                        // The perturbation is scaled by the width of the domain, so deltaQ is a
                        // relative step.
                        y = yd + deltaQ * (yu - yl);
                        if (mutationIsBounded == true && y >= yl && y <= yu)
                            break;
                    }
                    #endregion

                    if (maxTrials != 0 && cntr == maxTrials)
                    {
                        // this means that we have taken all margin to
                        // actually find a value within the domain margins,
                        // so potentially there is no contained microregion
                        // (or a really really really really really small one)
                        // which causes our algorithm to take all trials
                        // without reason 
                        // we then simply have to take some more points
                        // and see what fits!

                        y = random.NextDouble() * 1.0;
                    }

                    ind[i].value = y;
                }
            }

            // Objectives are cleared because the parameters have changed, and the individual has
            // to be evaluated again.
            ind_.Objectives.Clear();
        }


        /// <summary>
        /// performs an alternative polynomial mutation
        /// </summary>
        /// <param name="r">xo random number generator</param>
        /// <param name="ind">individual of problem formulation</param>
        /// <param name="MutationProbability">the change to incur a mutation</param>
        /// <param name="MutationRate">the rate of change when performing a 
        /// mutation</param>
        public void mutation_ETH_HypE(
            System.Random r,
            ref OctoSolution ind,
            double MutationProbability,
            double MutationRate,
            double scaleFactor)
        {
            if (ind == null) return;
            for (int i = 0; i < ind.Parameters.Count; i++)
            {
                // evaluate probability
                if (r.NextDouble() <= MutationProbability)
                {
                    double nm = (1.0 - MutationRate) * 100.0;
                    double rnd = r.NextDouble();

                    double delta = 0.0;

                    // get value within domain
                    double curVal
                        = ind.Parameters[i].value / scaleFactor;

                    double lb
                        = 0.0;
                    double ub
                        = 1.0;


                    // we want something within [0,1]

                    // inner values needed for delta
                    double rangeTotal = (ub - lb);
                    double rangeLb = (curVal - lb);
                    double rangeUb = ub - curVal;
                    // dist is the distance to the nearer bound. Example: curVal 0.2 gives dist
                    // 0.2.
                    double dist = Math.Min(rangeLb, rangeUb) / rangeTotal;

                    if (rnd < 0.5)
                    {
                        delta = Math.Pow(
                            ((2.0 * rnd
                            + (1.0 - 2.0 * rnd)
                            * Math.Pow(
                            (1.0 - dist), nm + 1.0))),
                            (1.0 / (nm + 1.0))) - 1.0;

                    }
                    else
                    {
                        double term
                            = (2.0 * (1.0 - rnd)
                            + 2.0 * (rnd - 0.50)
                            * Math.Pow((1.0 - dist), nm + 1.0));
                        delta = 1.0 - Math.Pow((term),
                            (1.0 / (nm + 1.0)));
                    }

                    // Clamping delta to +/- dist keeps the result inside [0, 1] before it is
                    // scaled back. In the example, the new value stays within [0, 0.4].
                    if (delta > dist)
                    {
                        delta = dist;
                    }
                    else if (delta < -dist)
                    {
                        delta = -dist;
                    }

                    ind.Parameters[i].value
                        = (curVal + delta * rangeTotal)
                        * scaleFactor;
                }
            }
            // Objectives are cleared so the mutated individual gets re-evaluated.
            ind.Objectives.Clear();
        }
        #endregion
    }
}
