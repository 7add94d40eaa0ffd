/*
 * Gathers the NEAT breeder settings from the component inputs into a fresh NeatParameters object
 * and outputs it wrapped in GH_NeatParameters. SolveInstance reads each input by its registration
 * index, so the order in RegisterInputParams and the indices used in SolveInstance must stay in
 * step. Most values are copied straight into fields. A few are converted first: the
 * connection-mutation tree is parsed branch by branch into parameter groups, and the minimum
 * species count is derived from a percentage of the population size.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SharpNeatLib.Evolution;
using Octopus.Properties;
using Grasshopper.Kernel.Data;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Component to set Neat Parameters like the Pruning phase
    /// </summary>
    public class Component_AllBreederSettings : GH_Component
    {
        #region Constructor

        public Component_AllBreederSettings()
            : base("Breeder Settings - All (oEL)", "SetAll (octEvoLearn)",
            "Settings for the NEAT Algorithm to evolve an ANN", "Octopus", "Evolutionary Learning")
        {
        }

        #endregion Constructor
        #region Methods

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Inputs are numbered 0 to 24 in registration order, and SolveInstance reads them by
            // those numbers. Inserting or removing a parameter here shifts every later index
            // there.
            pManager.AddNumberParameter("connectionWeightRange", "connectionWeightRange", "connectionWeightRange", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("pOffspringAsexual", "pOffspringAsexual", "pOffspringAsexual", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("pOffspringSexual", "pOffspringSexual", "pOffspringSexual", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("pInterspeciesMating", "pInterspeciesMating", "pInterspeciesMating", GH_ParamAccess.item, 0.01);
            pManager.AddNumberParameter("PopInterCon", "PopInterCon", "pInitialPopulationInterconnections", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("pMutateConnectionWeights", "pMutateConnectionWeights", "pMutateConnectionWeights" , GH_ParamAccess.item, 0.988);
            pManager.AddNumberParameter("pMutateAddNode", "pMutateAddNode", "pMutateAddNode", GH_ParamAccess.item, 0.008);
            pManager.AddNumberParameter("pMutateAddModule", "pMutateAddModule", "pMutateAddModule", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("pMutateAddConnection", "pMutateAddConnection", "pMutateAddConnection", GH_ParamAccess.item, 0.02);
            pManager.AddNumberParameter("pMutateDeleteConnection", "pMutateDeleteConnection", "pMutateDeleteConnection", GH_ParamAccess.item, 0.001);
            pManager.AddNumberParameter("pMutateDeleteSimpleNeuron", "pMutateDeleteSimpleNeuron", "pMutateDeleteSimpleNeuron", GH_ParamAccess.item, 0);
            // Tree access lets each branch describe one mutation group of exactly seven numbers,
            // in the order listed in the description.
            pManager.AddNumberParameter("connectionMutationParams", "connectionMutationParams", 
                "Each branch holds parameters for a type of mutation; See the template file for a ready-made. " + 
                "\n0: activation proportion [probability of group, 0-1, fraction per total sum approach], " +
                "\n1: perturbation type [0-JiggleEven, 1-JiggleNormalDistribution, 2-Reset], " + 
                "\n2: selection type [0-Proportional, 1-Fixed Quantity], " + 
                "\n3: proportion [% of connections to be mutated], " +
                "\n4: quantity [how many connections should be mutated], " +
                "\n5: perturbation amount [how much will be added/subtracted to/from the connection weight], " +
                "\n6: sigma [Standard deviation to randomly sample, sample being added/subtracted to connection weight]", GH_ParamAccess.tree);
            // Index 11 is the mutation tree, the only optional input. It is optional so the
            // component can still solve without a tree and keep the groups NeatParameters starts
            // with.
            pManager[11].Optional = true;
            pManager.AddNumberParameter("compatibilityThreshold", "compatibilityThreshold", "compatibilityThreshold", GH_ParamAccess.item, 8);
            pManager.AddNumberParameter("compatibilityDisjointCoeff", "compatibilityDisjointCoeff", "compatibilityDisjointCoeff", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("compatibilityExcessCoeff", "compatibilityExcessCoeff", "compatibilityExcessCoeff" , GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("compatibilityWeightDeltaCoeff", "compatibilityWeightDeltaCoeff", "compatibilityWeightDeltaCoeff", GH_ParamAccess.item, 0.05);
            pManager.AddNumberParameter("elitismProportion", "elitismProportion", "elitismProportion", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("selectionProportion", "selectionProportion", "selectionProportion" , GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("targetSpeciesCountMinPercent", "targetSpeciesCountMinPercent", "targetSpeciesCountMin in Percent of population size" , GH_ParamAccess.item, 0.05);
            pManager.AddNumberParameter("pruningPhaseBeginComplexityThreshold", "pruningPhaseBeginComplexityThreshold", "pruningPhaseBeginComplexityThreshold", GH_ParamAccess.item, 50);
            pManager.AddIntegerParameter("pruningPhaseBeginFitnessStagnationThreshold", "pruningPhaseBeginFitnessStagnationThreshold", "pruningPhaseBeginFitnessStagnationThreshold", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("pruningPhaseEndComplexityStagnationThreshold", "pruningPhaseEndComplexityStagnationThreshold", "pruningPhaseEndComplexityStagnationThreshold", GH_ParamAccess.item, 15);
            pManager.AddIntegerParameter("speciesExtinctionAge", "speciesExtinctionAge", "speciesExtinctionAge", GH_ParamAccess.item, 200);
            pManager.AddBooleanParameter("enablePruning", "enablePruning", "enablePruning", GH_ParamAccess.item, true);
            pManager.AddIntegerParameter("Eval MutatedReTries", "Eval MutatedReTries", "During Breeding, if an evaluation is invalid, how often should evaluation be retried with a mutated version of the initial failed NeatGenome?", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GH_CppnParameter(), "Settings", "S", "Settings for the evolution of Networks");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new object is built on every solve, so settings from an earlier solve never carry
            // over; each GetData call below writes straight into its field through ref.
            NeatParameters np = new NeatParameters();
            np.ghInputTypePriority = 0;

            DA.GetData<double>(0, ref np.connectionWeightRange);
            DA.GetData<double>(1, ref np.pOffspringAsexual);
            DA.GetData<double>(2, ref np.pOffspringSexual);
            DA.GetData<double>(3, ref np.pInterspeciesMating);
            // The field is a float but Grasshopper delivers doubles, so the value is read into a
            // local and then narrowed.
            double popInterCon = 1.0f;
            DA.GetData<double>(4, ref popInterCon);
            np.pInitialPopulationInterconnections = (float)popInterCon;
            DA.GetData<double>(5, ref np.pMutateConnectionWeights);
            DA.GetData<double>(6, ref np.pMutateAddNode);
            DA.GetData<double>(7, ref np.pMutateAddModule);
            DA.GetData<double>(8, ref np.pMutateAddConnection);
            DA.GetData<double>(9, ref np.pMutateDeleteConnection);
            DA.GetData<double>(10, ref np.pMutateDeleteSimpleNeuron);

            GH_Structure<GH_Number> mutationParameters = new GH_Structure<GH_Number>();
            var successfulConMutationParameterParse = false;

            //First we check if input arrives at all, if null retrieve of course prevalent breeder settings
            if (DA.GetDataTree(11, out mutationParameters))
            {
                //If input arrived, let's do some pre-checking
                List<ConnectionMutationParameterGroup> cmpgl = new List<ConnectionMutationParameterGroup>();

                // Every branch is checked on its own. A branch of the wrong length raises an error
                // but does not stop the branches after it.
                foreach (List<GH_Number> cmp in mutationParameters.Branches)
                {
                    if (cmp.Count == 7)
                    {
                        // Tracks whether this branch's type codes are in range; a branch is added
                        // only if it stays true.
                        bool ptc = true;

                        // Only the exact values 0, 1 and 2 pick a type. A value such as 1.5 passes
                        // the range check below and leaves the JigglyEvenly default.
                        var perturbationType = ConnectionPerturbationType.JigglyEvenly;
                        if (cmp[1].Value == 0) perturbationType = ConnectionPerturbationType.JigglyEvenly;
                        if (cmp[1].Value == 1) perturbationType = ConnectionPerturbationType.JigglyNormalDist;
                        if (cmp[1].Value == 2) perturbationType = ConnectionPerturbationType.Reset;
                        // A code outside 0..2 rejects the whole branch silently, with no runtime
                        // message.
                        if (cmp[1].Value < 0 || cmp[1].Value > 2) ptc = false;

                        // Same pattern as the perturbation type: 0 and 1 map to a type, and
                        // anything else within range (e.g. 0.5) keeps FixedQuantity.
                        var selectionType = ConnectionSelectionType.FixedQuantity;
                        if (cmp[2].Value == 0) selectionType = ConnectionSelectionType.ProportionalSelection;
                        if (cmp[2].Value == 1) selectionType = ConnectionSelectionType.FixedQuantity;
                        if (cmp[2].Value < 0 || cmp[2].Value > 1) ptc = false;
                    
                        if(ptc == true) {
                            // Values are taken by position 0 to 6. The quantity is truncated to an
                            // int, so 3.9 becomes 3.
                            ConnectionMutationParameterGroup temcmpg = new ConnectionMutationParameterGroup(cmp[0].Value, perturbationType, selectionType, cmp[3].Value, (int)cmp[4].Value, cmp[5].Value, cmp[6].Value);
                            cmpgl.Add(temcmpg);
                            // One valid branch is enough to set this flag, even if other branches
                            // were rejected.
                            successfulConMutationParameterParse = true;
                        }
                    }
                    else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ConnectionMutationParameter input has invalid number of arguments in one list, must be 7");
                }

                // If no branch parsed, the default groups stay untouched. Otherwise the defaults
                // are cleared first, so the parsed groups replace them rather than being appended.
                if (successfulConMutationParameterParse == true)
                {
                    np.ConnectionMutationParameterGroupList.Clear();
                    np.ConnectionMutationParameterGroupList.AddRange(cmpgl);
                }
            }

            DA.GetData<double>(12, ref np.compatibilityThreshold);
            DA.GetData<double>(13, ref np.compatibilityDisjointCoeff);
            DA.GetData<double>(14, ref np.compatibilityExcessCoeff);
            DA.GetData<double>(15, ref np.compatibilityWeightDeltaCoeff);
            DA.GetData<double>(16, ref np.elitismProportion);
            DA.GetData<double>(17, ref np.selectionProportion);
            double targetSpeciesCountMinPercent = 0.05;
            DA.GetData<double>(18, ref targetSpeciesCountMinPercent);
            // The minimum species count is a fraction of the populationSize already held by the
            // object, truncated and capped at targetSpeciesCountMax. For example, if
            // populationSize were 200, then 0.05 gives 10, unless targetSpeciesCountMax is lower.
            np.targetSpeciesCountMin = (int)Math.Min(np.targetSpeciesCountMax, np.populationSize * targetSpeciesCountMinPercent);
            double temPruningPhaseBeginComplexityThreshold = 50;
            DA.GetData<double>(19, ref temPruningPhaseBeginComplexityThreshold);
            // Same double-to-float narrowing as the interconnection probability.
            np.pruningPhaseBeginComplexityThreshold = (float)temPruningPhaseBeginComplexityThreshold; 
            DA.GetData<int>(20, ref np.pruningPhaseBeginFitnessStagnationThreshold);
            DA.GetData<int>(21, ref np.pruningPhaseEndComplexityStagnationThreshold);
            // The input registered as speciesExtinctionAge is stored in speciesDropoffAge.
            DA.GetData<int>(22, ref np.speciesDropoffAge);
            DA.GetData<bool>(23, ref np.enablePruning);
            DA.GetData<int>(24, ref np.onEvalFailHowManyMutatedRetries);

            // The single output carries the whole settings object, including the possibly replaced
            // mutation groups.
            DA.SetData(0, new GH_NeatParameters(np));

        }

        #endregion

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        #region Icon and GUID

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources._160107__25; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID; changing it
            // breaks existing files that use the component.
            get { return new Guid("{1f94a721-6aee-4e36-ad77-7d6006fbe10b}"); }
        }

        #endregion
    }
}
