/*
 * Reads a network and outputs its objective values, behaviour characteristics and phenotype
 * objects as lists. Each collection is copied element by element, and one that is null, including
 * a null Behavior, gives an empty list.
 */
using System;
using System.Collections.Generic;

using	Grasshopper.Kernel;
using	Rhino.Geometry;
using GalapagosComponents;


using	SharpNeatLib;
using	SharpNeatLib.NeatGenome;
using	SharpNeatLib.Evolution;


namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Grasshopper component that exposes a network's stored evaluation data rather than its
    /// structure.
    /// </summary>
    public class deconstructNeatGenomeObjectives : GH_Component
    {
        public deconstructNeatGenomeObjectives() : base("Deconstruct Network Obj (oEL)", "DeconNObj (octEvoLearn)", "Gives the Network's Objective and Fitness Values", "Octopus", "Evolutionary Learning") { }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The outputs mirror the construct component's Objectives, BC and Phenotype inputs.
            pManager.AddNumberParameter("Objectives", "O", ".objectives", GH_ParamAccess.list);
            pManager.AddNumberParameter("Behaviour Characteristics", "BC", ".behaviour.behaviorList", GH_ParamAccess.list);
            pManager.Register_GenericParam("Phenotype", "Ph", "Any data set as the phenotype of the network");
        }
        
         /// <summary>
         /// Reads the network, copies its lists and writes them to outputs 0 to 2.
         /// </summary>
         protected override void SolveInstance(IGH_DataAccess DA)
        {
            SharpNeatLib.NeatGenome.NeatGenome myNNiNT = null;
            GH_Network inNetwork = new GH_Network();
            // Nothing is output when no network is connected.
            if (!DA.GetData(0, ref inNetwork)) return;
            myNNiNT = inNetwork.Value;


            string rl = "";
            rl += "Tag: " + myNNiNT.Tag
              + "\nInputNeuronCount: " + myNNiNT.InputNeuronCount
              + "\nOutputNeuronCount: " + myNNiNT.OutputNeuronCount
              + "\nTotalNeuronCount: " + myNNiNT.NeuronGeneList.Count
              + "\nSpeciesId: " + myNNiNT.SpeciesId
              + "\nFitness: " + myNNiNT.Fitness
              + "\nTotalFitness: " + myNNiNT.TotalFitness
              + "\nRealFitness: " + myNNiNT.RealFitness

              + "\nGenomeAge: " + myNNiNT.GenomeAge
              + "\nGenomeId: " + myNNiNT.GenomeId
              + "\nlocality: " + myNNiNT.locality
              + "\nParentSpeciesId1: " + myNNiNT.ParentSpeciesId1
              + "\nParentSpeciesId2: " + myNNiNT.ParentSpeciesId2
              + "\nModuleGeneListCount: " + myNNiNT.ModuleGeneList.Count;

            List<double> myO = new List<double>();
            // Objectives may be null, for example on a genome built without them, so the output is
            // then an empty list.
            if (myNNiNT.objectives != null)
            {
                foreach (double o in myNNiNT.objectives)
                {
                    myO.Add(o);
                }
            }
            List<double> behaviorObjectives = new List<double>();
            if (myNNiNT.Behavior != null && myNNiNT.Behavior.objectives != null)
            {
                foreach (double bl in myNNiNT.Behavior.objectives)
                {
                    behaviorObjectives.Add(bl);
                }
            }
            List<double> behaviorCharacteristics = new List<double>();
            // Both Behavior and its behaviorList are checked, since either can be missing.
            if (myNNiNT.Behavior != null && myNNiNT.Behavior.behaviorList != null)
            {
                foreach (double bl in myNNiNT.Behavior.behaviorList)
                {
                    behaviorCharacteristics.Add(bl);
                }
            }

            List<object> myPh = new List<object>();
            // Phenotype items are passed on as they are, without conversion.
            if (myNNiNT.Phenotype != null)
            {
                foreach (object o in myNNiNT.Phenotype)
                {
                    myPh.Add(o);
                }
            }

            // Indices follow registration: objectives, then behaviour characteristics, then
            // phenotype.
            DA.SetDataList(0, myO);
            DA.SetDataList(1, behaviorCharacteristics);
            DA.SetDataList(2, myPh);
        }

         /// <summary>
         /// Primary exposure puts the component in the panel's first group.
         /// </summary>
         public override GH_Exposure Exposure
         {
             get { return GH_Exposure.primary; }
         }

         protected override System.Drawing.Bitmap Icon
         {
             get
             {
                 return Octopus.Properties.Resources._160107__37;
             }
         }

         /// <summary>
         /// Saved definitions refer to the component by this GUID, so it must stay fixed.
         /// </summary>
         public override Guid ComponentGuid
         {
             get { return new Guid("{b14566b0-b02c-4ec4-960d-e7af08a7a6cf}"); }
         }
    }
}
