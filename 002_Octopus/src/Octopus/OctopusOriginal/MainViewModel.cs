using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using HelixToolkit.Wpf;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Media3D;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using GH_IO;
using GH_IO.Serialization;
using Octopus.OctopusOriginal;
using Rhino.Geometry.Intersect;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// The view model for our main WPF window.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Guard read by TimelineSliderPosition. SetTimeLineRaw sets it to false while it moves the
        /// slider itself and back to true afterwards, so only slider changes made while it is true
        /// call ga.SetTimeLine. It starts as true, so user moves work from the start.
        /// </summary>
        bool UIevent = true;
        /// <summary>
        /// Backing value of ResetMessageVisible. UpdateUIfields sets it to true once when ga has
        /// scheduled the reset notice.
        /// </summary>
        private Boolean m_resetMessageVisible;
        /// <summary>
        /// Backing value of RecalcViewportSolutionsMessageVisible, raised once by UpdateUIfields
        /// from the matching scheduled flag on ga.
        /// </summary>
        private Boolean m_RecalcViewportSolutionsMessageVisible;

        /// <summary>
        /// Number of subdivision passes for the Delaunay front surface. 0 keeps the raw
        /// triangulation; positive values go to LoopSubdivision.Subdivide in
        /// UpdateSolutionGraphics.
        /// </summary>
        private int m_meshSmoothingLevel;
        /// <summary>
        /// While true, the scatter redraw collects the point of each Front and NonFront genome and
        /// draws a rectangle from the hypervolume reference corner to each point on the z = 0
        /// plane. The rectangles share the visual of the 2D front line and appear only when that
        /// line is drawn.
        /// </summary>
        bool m_showReferenceRectangles = false;
        /// <summary>
        /// While true, each drawn genome gets a billboard label with its rank, placed 4 units
        /// beyond its position on every axis.
        /// </summary>
        bool m_showFrontRank = false;



        /// <summary>
        /// Slider backing value. When SetTimeLineRaw sets it, it holds a generation number taken
        /// from ga.genNo_history, not a history index.
        /// </summary>
        int m_timelineSliderPosition;
        /// <summary>
        /// Generation number shown in the text box next to the slider; SetTimeLineRaw sets it
        /// together with the slider.
        /// </summary>
        int m_timelineText;
        /// <summary>
        /// Upper end of the timeline slider, set by SetTimeLineRaw when its setMax argument is
        /// true.
        /// </summary>
        int m_timelineMax;
        /// <summary>
        /// Index of the failed evaluation the user picked. It is only stored and announced here;
        /// UpdateUIfields refreshes it.
        /// </summary>
        int m_FailedIndexRestore;
        /// <summary>
        /// Count of failed evaluations shown to the user. Like the restore index, it is only stored
        /// and announced.
        /// </summary>
        int m_FailedIndexMax;

        /// <summary>
        /// Kind of a genome pool. UpdateSolutionGraphics picks color, shape and halo by this value.
        /// Archive, UnPreferredObjective and UnPreferredGenetic fall into its default branch, which
        /// adds no geometry for them.
        /// </summary>
        public enum DisplayType { Front, NonFront, History, PreferredObjective, UnPreferredObjective, Archive, Marked, PreferredGenetic, UnPreferredGenetic};
        
        /// <summary>
        /// Pools of genomes to draw. Entry i is described by entry i of GenomesDisplayType,
        /// GenomesDisplayShowAtAll, GenomesDisplayRescale, GenomesDisplayShowDelaunay,
        /// GenomesDisplayOpacity and GenomesDisplayShowHypEFitness. A pool added here needs one
        /// value in each of those lists, or the redraw indexes past their end.
        /// </summary>
        public List<List<Genome>> GenomesToDisplay = new List<List<Genome>>();
        /// <summary>
        /// Display kind of each pool, at the same index as GenomesToDisplay.
        /// </summary>
        public List<DisplayType> GenomesDisplayType = new List<DisplayType>();
        /// <summary>
        /// Per pool, true lets its objective values set the axis minimum and maximum. Pools with
        /// false are drawn on the scale the other pools define, so their points can fall outside
        /// the 100-unit cube.
        /// </summary>
        public List<Boolean> GenomesDisplayRescale = new List<bool>();
        /// <summary>
        /// Holds lists of pools per generation; GenomesToDisplayClearPools empties it together with
        /// the display pools.
        /// </summary>
        public List<List<List<Genome>>> GenomesOfLastGens = new List<List<List<Genome>>>();
        /// <summary>
        /// Per pool, false skips the pool both in the min/max scan and in drawing.
        /// </summary>
        public List<Boolean> GenomesDisplayShowAtAll = new List<bool>();
        /// <summary>
        /// Per pool, true collects its scatter positions for the 2D front line and the Delaunay
        /// surface.
        /// </summary>
        public List<Boolean> GenomesDisplayShowDelaunay = new List<bool>();
        /// <summary>
        /// Per-pool opacity used for History, PreferredObjective, PreferredGenetic and Marked
        /// pools. Front and NonFront pools use FrontTransparency and NonFrontTransparency instead.
        /// </summary>
        public List<double> GenomesDisplayOpacity = new List<double>();
        /// <summary>
        /// Per pool, true allows the HypE fitness label, which also needs ga.m_showHypEFitness.
        /// </summary>
        public List<bool> GenomesDisplayShowHypEFitness = new List<bool>();
        /// <summary>
        /// Objective vectors as lists of doubles, the same shape that checkHasSameObjectivesArray
        /// takes as its pool.
        /// </summary>
        public List<List<double>> GenomesToMarkAsArchive;

        // for the grid lines
        private bool showGridLines = true;
        // for the coordinate system
        private bool showCoordinateSystem = true;

        // used for dispaly of delaunay triangulation
        private TextGroupVisual3D currentTextGroupContainer = new TextGroupVisual3D();
        /// <summary>
        /// Axis label billboard group from the last redraw, kept so ClearScreen can remove it from
        /// owner.view1. UpdateSolutionGraphics replaces it each time it draws axis texts.
        /// </summary>
        private BillboardTextGroupVisual3D currentBillboardContainer = new BillboardTextGroupVisual3D();
        /// <summary>
        /// Delaunay surface visuals that ClearScreen removes and empties. UpdateSolutionGraphics
        /// checks whether it is empty to choose between two greys.
        /// </summary>
        private List<ModelVisual3D> currentDelaunayModel = new List<ModelVisual3D>();
        /// <summary>
        /// Groups of 2D front line visuals, one group per pool drawn, so ClearScreen can take them
        /// out of view1.
        /// </summary>
        private List<List<LinesVisual3D>> currentDelaunayWireFrameModel = new List<List<LinesVisual3D>>();
        /// <summary>
        /// Ancestor line groups that ClearScreen removes from view1 and then empties.
        /// </summary>
        private List<List<LinesVisual3D>> currentAncestorLinesModel = new List<List<LinesVisual3D>>();
        /// <summary>
        /// Container of parent-to-child arrows from the last scatter redraw. It stays null until
        /// the first redraw, which is why ClearScreen checks it before removing it.
        /// </summary>
        private ContainerUIElement3D currentAncestorArrowContainer;
        /// <summary>
        /// Billboard group with the rank and HypE fitness labels from the last scatter redraw,
        /// removed by ClearScreen.
        /// </summary>
        private BillboardTextGroupVisual3D currentBillboardContainer2;

        /// <summary>
        /// Hosting control. It supplies view1 and its camera, GenomesForShapes, ResetCam, the
        /// objectives grid and the surface rendered to PNG, so every drawing method goes through
        /// it.
        /// </summary>
        private UserControl2 owner;
        /// <summary>
        /// GA state that nearly every property reads and writes directly, so a binding change
        /// reaches ga at once.
        /// </summary>
        public GA ga;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel(UserControl2 owner_,GA ga_)
        {
            // Going through the properties raises PropertyChanged, which does nothing here because
            // no handler can be attached yet inside the constructor.
            ResetMessageVisible = false;
            RecalcViewportSolutionsMessageVisible = false;
            this.showCoordinateSystem = true;
            this.showGridLines = true;


            // ga is assigned before the other properties, although none of the setters below
            // reaches ga with these starting values.
            this.ga = ga_;

            m_meshSmoothingLevel = 0;
            // Each value equals the field's default, so the change checks in these setters return
            // at once and never reach ga.SetTimeLine.
            TimelineSliderPosition = 0;
            TimelineMax = 0;
            FailedIndexMax = 0;
            FailedIndexRestore = 0;
            // owner is assigned last. Nothing earlier in the constructor uses it, while
            // UpdateSolutionGraphics and every setter that redraws need it.
            owner = owner_;
        }

        /// <summary>
        /// this one is called when the window is opened.
        /// sets numerical inputs of the GUI to the values read from the GA parameter 
        /// </summary>
        public void UpdateUIfields()
        {
            // Each scheduled flag on ga is consumed once: the notice is shown and the flag on ga
            // is cleared, so reopening the window does not show it again until ga schedules it
            // anew.
            if (ga.ScheduledResetMessageThere)
            {
                ResetMessageVisible = true;
                ga.ScheduledResetMessageThere = false; 
            }

            if (ga.ScheduledRecalcViewportSolutionsMessageVisible)
            {
                RecalcViewportSolutionsMessageVisible = true;
                ga.ScheduledRecalcViewportSolutionsMessageVisible = false;
            }


            // Raising these names makes the bindings re-read their values from ga, so the window
            // shows values the GA changed while it was closed. A property missing from this list
            // keeps its old display until its own setter runs.
            RaisePropertyChanged("GeneticDistanceCanvasHeight");
            RaisePropertyChanged("MutationRate");
            RaisePropertyChanged("MutationProbability");
            RaisePropertyChanged("Elitism");
            RaisePropertyChanged("CrossoverRate");
            RaisePropertyChanged("PopulationSizeTextBoxText");
            RaisePropertyChanged("MaxGenerationsTextBoxText");
            RaisePropertyChanged("recordHistoryIntervalTextBoxText");
            RaisePropertyChanged("saveHistoryIntervalTextBoxText");
            RaisePropertyChanged("HypERefPointTextBoxText");

            // Algorithm pair used as radio buttons: raising both HypE and SPEA2 refreshes
            // whichever one ga.GAtype now selects.
            RaisePropertyChanged("HypE");
            RaisePropertyChanged("SPEA2");
            RaisePropertyChanged("SingleSteps");
            RaisePropertyChanged("AutoAdaptR");
            
            // ga.scaleTo picks one of three options, so all three names are raised and only the
            // matching one shows as checked.
            RaisePropertyChanged("ScaleToFront");
            RaisePropertyChanged("ScaleToElite");
            RaisePropertyChanged("ScaleToHistory");
            RaisePropertyChanged("ShowFront");
            RaisePropertyChanged("ShowElite");
            RaisePropertyChanged("ShowHistorySolutions");
            
            // The transparency sliders are refreshed without a redraw; their values take effect on
            // the next UpdateSolutionGraphics or ga.RedrawSolutions.
            RaisePropertyChanged("NonFrontTransparency");
            RaisePropertyChanged("FrontTransparency");
            RaisePropertyChanged("HistoryTransparency");

            // Failed-evaluation indices live in this view model, not in ga, so raising them only
            // reshows the values already stored here.
            RaisePropertyChanged("FailedIndexRestore");
            RaisePropertyChanged("FailedIndexMax");
            RaisePropertyChanged("timeLimitPerSolution");

            RaisePropertyChanged("DiversifyParameters");
            RaisePropertyChanged("KeepExtremes");

            // Export and multi-axe view settings are refreshed last. The mutation type options and
            // viewport toggles such as ShowGridLines are not in this list.
            RaisePropertyChanged("ExportContent");
	        RaisePropertyChanged("MultiAxeViewLineWidth");
            RaisePropertyChanged("MultiAxeViewLineWidthMin");
	        RaisePropertyChanged("MultiAxeViewColWidth");
	        RaisePropertyChanged("MultiAxeViewOn");
	        RaisePropertyChanged("MultiAxeViewScaling");
	        RaisePropertyChanged("MultiAxeViewScaleHeight");
	        RaisePropertyChanged("MultiAxeViewScalePower");
	        RaisePropertyChanged("MultiAxeViewThicknessScalingPower");
            RaisePropertyChanged("MultiAxeViewPipeRes");
 

        }





        #region Normal Properties

        /// <summary>
        /// when set to true, some POP-UP messages are not executed
        /// </summary>
        public Boolean ResetMessageVisible
        {
            get
            {
                return m_resetMessageVisible;
            }
            set
            {
                // Plain stored flag with no change check, so every set raises PropertyChanged,
                // even with the same value.
                m_resetMessageVisible = value;
                RaisePropertyChanged("ResetMessageVisible");
            }
        }
        /// <summary>
        /// debug
        /// </summary>
        public Boolean DEBUG
        {
            get
            {
                return ga.DEBUG;
            }
            set
            {
                // Stored on ga itself, so the flag lasts as long as the GA object rather than this
                // view model.
                ga.DEBUG = value;
                RaisePropertyChanged("DEBUG");
            }
        }
       
        /// <summary>
        /// Reads and writes ga directly without raising PropertyChanged, so a bound control does
        /// not see changes made from code.
        /// </summary>
        public Boolean CaptureDuringEvaluation
        {
            get
            {
                return ga.CaptureDuringEvaluation;
            }
            set
            {
                ga.CaptureDuringEvaluation = value;
            }
        }
        
        /// <summary>
        /// Forwards to ga without notification. When true, UpdateSolutionGraphics and
        /// AnimateViewportTurntable call takeHiResScreenShot after each redraw or frame.
        /// </summary>
        public Boolean CaptureViewportToFileOnUpdate
        {
            get
            {
                return ga.CaptureViewportToFileOnUpdate;
            }
            set
            {
                ga.CaptureViewportToFileOnUpdate = value;
            }
        }
                
        /// <summary>
        /// Visibility flag for the notice about recomputing viewport solutions. UpdateUIfields sets
        /// it to true when ga scheduled it.
        /// </summary>
        public Boolean RecalcViewportSolutionsMessageVisible
        {
            get
            {
                return m_RecalcViewportSolutionsMessageVisible;
            }
            set
            {
                m_RecalcViewportSolutionsMessageVisible = value;
                RaisePropertyChanged("RecalcViewportSolutionsMessageVisible");
            }
        }

        /// <summary>
        /// makes sure that archive-sizes and alike are also adapted to valid values
        /// </summary>
        public string PopulationSizeTextBoxText
        {
            get
            {
                return ga.PopulationSize.ToString();
            }
            set
            {
                ga.PopulationSize = (int)ToDouble(value, (double)ga.PopulationSize);
                // The archive size follows the population size on every set; a population of 50
                // gives an archive of 50.
                ga.ArchiveSize = ga.PopulationSize;
                // Raised even when the parsed value did not change, which makes the bound text box
                // re-read the stored number and replace rejected text.
                RaisePropertyChanged("PopulationSizeTextBoxText");
            }
        }

        /// <summary>
        /// maximum number of generations
        /// </summary>
        public string MaxGenerationsTextBoxText
        {
            get
            {
                return ga.Generations.ToString();
            }
            set
            {
                // Parsed like the population size: bad text keeps the old count and fractions are
                // cut, so "100.9" gives 100.
                ga.Generations = (int)ToDouble(value, (double)ga.Generations);
                RaisePropertyChanged("MaxGenerationsTextBoxText");
            }
        }
        /// <summary>
        /// Every? Kept in memory
        /// </summary>
        public string recordHistoryIntervalTextBoxText
        {
            get
            {
                return ga.recordHistoryInterval.ToString();
            }
            set
            {
                // Stored as ga.recordHistoryInterval; text that does not parse leaves the interval
                // unchanged.
                ga.recordHistoryInterval = (int)ToDouble(value, (double)ga.recordHistoryInterval);
                RaisePropertyChanged("recordHistoryIntervalTextBoxText");
            }
        }
        /// <summary>
        /// Every? Written to disk
        /// </summary>
        public string saveHistoryIntervalTextBoxText
        {
            get
            {
                return ga.writeHistoryInterval.ToString();
            }
            set
            {
                // This text box edits ga.writeHistoryInterval, a different field from the record
                // interval above, so the two intervals are set independently, for example 1 and
                // 10.
                ga.writeHistoryInterval = (int)ToDouble(value, (double)ga.writeHistoryInterval);
                RaisePropertyChanged("saveHistoryIntervalTextBoxText");
            }
        }

        /// <summary>
        /// hypervolume specific reference point
        /// </summary>
        public string HypERefPointTextBoxText
        {
            get
            {
                return ga.bound.ToString();
            }
            set
            {
                ga.bound = (double)ToDouble(value, (double)ga.bound);
                RaisePropertyChanged("HypERefPointTextBoxText");
            }
        }
        /// <summary>
        /// moves Rhino main windows into background during evaluation/solution 
        /// </summary>
        public Boolean MinimizeRhinoOnStart
        {
            get
            {
                return ga.minimizeRhinoOnStart;
            }
            set
            {
                // Only stored on ga and announced; nothing is redrawn.
                ga.minimizeRhinoOnStart = value;
                RaisePropertyChanged("MinimizeRhinoOnStart");
            }
        }
        /// <summary>
        /// When this is true, genomes of the initial population will not just be generated randomly. 
        /// </summary>
        public Boolean FillByRandomTries
        {
            get
            {
                return ga.fillByRandomTries;
            }
            set
            {
                // Stored on ga and announced; the viewport is not redrawn.
                ga.fillByRandomTries = value;
                RaisePropertyChanged("FillByRandomTries");
            }
        }
        /// <summary>
        /// This one will maintain diversity of parameters by insertion of an additional objective. 
        /// </summary>
        public Boolean DiversifyParameters
        {
            get
            {
                return ga.DiversifyParameters;
            }
            set
            {
                // The flag is written before the objective is added or removed, so ga already
                // holds the new state while its objective list changes.
                ga.DiversifyParameters = value;
                RaisePropertyChanged("DiversifyParameters");
                // Runs on every set with no change check, so setting true twice calls
                // AddParameterDiversityObj twice.
                if (value == true)
                {
                    ga.AddParameterDiversityObj();
                }
                else
                {
                    ga.RemoveParameterDiversityGoal();
                }
            }
        }

        /// <summary>
        /// this one will ensure that solutions at the extremes of an objective are explored more
        /// </summary>
        public Boolean KeepExtremes
        {
            get
            {
                return ga.KeepExtremes;
            }
            set
            {
                // Stored on ga and announced; no redraw follows.
                ga.KeepExtremes = value;
                RaisePropertyChanged("KeepExtremes");
            }
        }
        /// <summary>
        /// gets or sets wether solution meshes are recorded
        /// </summary>
        public Boolean RecordSolutionMeshes
        {
            get
            {
                return ga.RecordSolutionMeshes;
            }
            set
            {
                // Stored on ga and announced; the redraw only uses meshes that genomes already
                // carry.
                ga.RecordSolutionMeshes = value;
                RaisePropertyChanged("RecordSolutionMeshes");
            }
        }

        /// <summary>
        /// if true: rescale visualized geometry until front solution has same size as reference solution
        /// </summary>
        public Boolean ScaleToFront
        {
            get
            {
                return (ga.scaleTo == 0);
            }
            set
            {
                // Acts only on true. Clearing the option leaves ga.scaleTo as it was, so moving
                // off 0 needs another option set to true.
                if (value) { ga.scaleTo = 0; }
                RaisePropertyChanged("ScaleToFront");
            }
        }
        /// <summary>
        /// if true: rescale visualized geometry until elite solution has same size as reference solution
        /// </summary>
        public Boolean ScaleToElite
        {
            get
            {
                return (ga.scaleTo == 1);
            }
            set
            {
                // A value of 1 selects the elite group as scale reference; false is ignored as
                // with the front option.
                if (value) { ga.scaleTo = 1; }
                RaisePropertyChanged("ScaleToElite");
            }
        }
        /// <summary>
        /// if true: rescale visualized geometry until best solution ever has same size as reference solution
        /// </summary>
        public Boolean ScaleToHistory
        {
            get
            {
                return (ga.scaleTo == 2);
            }
            set
            {
                // A value of 2 selects the history as scale reference; false leaves scaleTo
                // unchanged.
                if (value) { ga.scaleTo = 2; }
                RaisePropertyChanged("ScaleToHistory");
            }
        }
        /// <summary>
        /// show the nondominated solutions
        /// </summary>
        public Boolean ShowFront
        {
            get
            {
                return ga.m_showFront;
            }
            set
            {
                // The whole viewport is rebuilt on every set, whether or not the value changed.
                ga.m_showFront = value;
                RaisePropertyChanged("ShowFront");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// show the elite solutions
        /// </summary>
        public Boolean ShowElite
        {
            get
            {
                return ga.m_showElite;
            }
            set
            {
                // Stored on ga, announced, and followed by a full viewport rebuild.
                ga.m_showElite = value;
                RaisePropertyChanged("ShowElite");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// show old solutions in the viewport
        /// </summary>
        public Boolean ShowHistorySolutions
        {
            get
            {
                return ga.m_showHistorySolutions;
            }
            set
            {
                // The scatter redraw draws History boxes only while ga.m_showHistorySolutions is
                // true, so this toggle shows or hides them at once.
                ga.m_showHistorySolutions = value;
                RaisePropertyChanged("ShowHistorySolutions");
                UpdateSolutionGraphics();
            }
        }

        /// <summary>
        /// gets or sets wether to use HypE for the GA part 
        /// </summary>
        public Boolean HypE
        {
            get
            {
                return (ga.GAtype == 1);
            }                
            set
            {
                // Only true writes GAtype, so 1 selects HypE; clearing the box leaves the
                // algorithm unchanged until SPEA2 is set.
                if (value) { ga.GAtype = 1; }
                RaisePropertyChanged("HypE");
            }
        }
        /// <summary>
        /// gets or sets wether to use SPEA2 for the GA part 
        /// </summary>
        public Boolean SPEA2
        {
            get
            {
                return (ga.GAtype == 0);
            }
            set
            {
                // GAtype 0 selects SPEA2; false is ignored so the radio pair cannot leave ga
                // without a type.
                if (value) { ga.GAtype = 0; }
                RaisePropertyChanged("SPEA2");
            }
        }




        /// <summary>
        /// selects mutation type 0
        /// </summary>
        public Boolean PolynomialMutate
        {
            get
            {
                return (ga.MutationType == 0);
            }
            set
            {
                // MutationType 0. The four mutation options share ga.MutationType, and each acts
                // only when set to true.
                if (value) { ga.MutationType = 0; }
                RaisePropertyChanged("PolynomialMutate");
            }
        }
        /// <summary>
        /// selects mutation type 1
        /// </summary>
        public Boolean AltPolyMutate
        {
            get
            {
                return (ga.MutationType == 1);
            }
            set
            {
                // MutationType 1; setting false changes nothing.
                if (value) { ga.MutationType = 1; }
                RaisePropertyChanged("AltPolyMutate");
            }
        }
        /// <summary>
        /// selects mutation type 2
        /// </summary>
        public Boolean HypEMutation
        {
            get
            {
                return (ga.MutationType == 2);
            }
            set
            {
                // MutationType 2; setting false changes nothing.
                if (value) { ga.MutationType = 2; }
                RaisePropertyChanged("HypEMutation");
            }
        }
        /// <summary>
        /// selects mutation type 3
        /// </summary>
        public Boolean CustomMutation
        {
            get
            {
                return (ga.MutationType == 3);
            }
            set
            {
                // MutationType 3; setting false changes nothing.
                if (value) { ga.MutationType = 3; }
                RaisePropertyChanged("CustomMutation");
            }
        }
        /// <summary>
        /// step individual generations
        /// </summary>
        public Boolean SingleSteps
        {
            get
            {
                return ga.SingleStepping;
            }
            set
            {
                // Stored on ga and announced; no redraw.
                ga.SingleStepping = value;
                RaisePropertyChanged("SingleSteps");
            }
        }
        /// <summary>
        /// adapt the hypervolume reference point automatically
        /// </summary>
        public Boolean AutoAdaptR
        {
            get
            {
                return ga.AutoAdaptR;
            }
            set
            {
                // Stored on ga and announced; no redraw.
                ga.AutoAdaptR = value;
                RaisePropertyChanged("AutoAdaptR");
            }
        }

        /// <summary>
        /// when true, reference rectangle of Hype is drawn to viewport
        /// </summary>
        public Boolean ShowReferenceRectangles
        {
            get
            {
                return m_showReferenceRectangles;
            }
            set
            {
                // Stored in this view model, not on ga; the redraw collects front points for the
                // rectangles only while it is true.
                m_showReferenceRectangles = value;
                RaisePropertyChanged("ShowReferenceRectangles");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// update interval of the viewport and diagrams
        /// </summary>
        public int UpdateInterval
        {
            get
            {
                return (int)ga.UpdateInterval;
            }
            set
            {
                // Only stored on ga and announced; the getter casts the stored value to int.
                ga.UpdateInterval = value;
                RaisePropertyChanged("UpdateInterval");
            }
        }
        /// <summary>
        /// Horizontal spacing between multi-axe-view-axes
        /// </summary>
        public int MultiAxeViewColWidth
        {
            get
            {
                // Horizontal distance between axes: objective j sits at x = j * width, so width 30
                // puts the third objective at x = 60.
                return (int)ga.MultiAxeViewColWidth;
            }
            set
            {
                ga.MultiAxeViewColWidth = (int)value;
                RaisePropertyChanged("MultiAxeViewColWidth");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// Pipe resolution of tubes used in multi-axe-view
        /// </summary>
        public int MultiAxeViewPipeRes
        {
            get
            {
                return ga.MultiAxeViewPipeRes;
            }
            set
            {
                // Every AddTube call in the multi-axe view uses this value as its segment count;
                // the redraw reads it through this property.
                ga.MultiAxeViewPipeRes = (int)value;
                RaisePropertyChanged("MultiAxeViewPipeRes");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// When true, multi-axe-view tubes are stacked and their thickness is scaled
        /// </summary>
        public Boolean MultiAxeViewScaling
        {
            get
            {
                return ga.MultiAxeViewScaling;
            }
            set
            {
                // The change check avoids a full redraw when the binding sets the same value
                // again.
                if (ga.MultiAxeViewScaling != value)
                {
                    ga.MultiAxeViewScaling = (Boolean)value;
                    RaisePropertyChanged("MultiAxeViewScaling");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// power applied to the normalized objective values when ordering multi-axe-view tubes
        /// </summary>
        public double MultiAxeViewScalePower
        {
            get
            {
                return ga.MultiAxeViewScalePower;
            }
            set
            {
                // Exponent applied to each normalized objective before summing. Power 2 turns 0.5
                // and 1.0 into 0.25 + 1 = 1.25, and these sums order the tubes along z.
                ga.MultiAxeViewScalePower = value;
                RaisePropertyChanged("MultiAxeViewScalePower");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// Exponent of the tube width falloff in the multi-axe view. The redraw rounds it to a
        /// whole number, so 2.4 acts as 2.
        /// </summary>
        public double MultiAxeViewThicknessScalingPower
        {
            get
            {
                return ga.MultiAxeViewThicknessScalingPower;
            }
            set
            {
                ga.MultiAxeViewThicknessScalingPower = value;
                RaisePropertyChanged("MultiAxeViewThicknessScalingPower");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// height step between stacked multi-axe-view tubes. Negative values flip the stacking direction.
        /// </summary>
        public double MultiAxeViewScaleHeight
        {
            get
            {
                return ga.MultiAxeViewScaleHeight;
            }
            set
            {
                // Z step between stacked tubes. The redraw keeps its sign but raises its size to
                // at least 0.00001, and 0 becomes -0.00001.
                ga.MultiAxeViewScaleHeight = value;
                RaisePropertyChanged("MultiAxeViewScaleHeight");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// Width of tube-lines connecting genome representations in multi-axe-view
        /// </summary>
        public double MultiAxeViewLineWidth
        {
            get
            {
                return ga.MultiAxeViewLineWidth;
            }
            set
            {
                // Base tube width; with stacking on it is also the width of the tube at rank 0.
                ga.MultiAxeViewLineWidth = value;
                RaisePropertyChanged("MultiAxeViewLineWidth");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// With stacking on, tube widths fall from MultiAxeViewLineWidth toward this value as rank
        /// rises; the difference of the two is the width range. Values 2 and 1 give a range of 1.
        /// </summary>
        public double MultiAxeViewLineWidthMin
        {
            get
            {
                return ga.MultiAxeViewLineWidthMin;
            }
            set
            {
                ga.MultiAxeViewLineWidthMin = value;
                RaisePropertyChanged("MultiAxeViewLineWidthMin");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// The front can be meshed by a Delaunay triangulation. 
        /// smoothing level: 0 = no smoothing at all, higher values subdivide the mesh further. 
        /// </summary>
        public int MeshSmoothingLevel
        {
            get 
            { 
                return m_meshSmoothingLevel; 
            }
            set 
            {
                // Stored here, not on ga; the redraw subdivides the Delaunay surface this many
                // times when the value is above 0.
                m_meshSmoothingLevel = value;
                RaisePropertyChanged("MeshSmoothingLevel");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// The front can be meshed by a Delaunay triangulation.
        /// </summary>
        public Boolean ShowDelaunayFrontMesh
        {
            get
            {
                return ga.m_showDelaunayFrontMesh;
            }
            set
            {
                // Drawn only for pools whose GenomesDisplayShowDelaunay entry is true and that
                // give more than two points.
                ga.m_showDelaunayFrontMesh = value;
                RaisePropertyChanged("ShowDelaunayFrontMesh");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// shows the front as a line through the sorted front points
        /// </summary>
        public Boolean Show2DFrontLine
        {
            get
            {
                return ga.m_show2DFrontLine;
            }
            set
            {
                // Needs the pool's GenomesDisplayShowDelaunay entry and more than two points, like
                // the Delaunay surface.
                ga.m_show2DFrontLine = value;
                RaisePropertyChanged("Show2DFrontLine");
                UpdateSolutionGraphics();
            }
        }


        /// <summary>
        /// visualize the hypE-fitness-metric for each individual.
        /// </summary>
        public Boolean ShowHypEFitness
        {
            get
            {
                return ga.m_showHypEFitness;
            }
            set
            {
                // Labels also need the pool's GenomesDisplayShowHypEFitness entry, and History
                // pools need ShowHistorySolutions as well.
                ga.m_showHypEFitness = value;
                RaisePropertyChanged("ShowHypEFitness");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// visualize the rank of each individual
        /// </summary>
        public Boolean ShowFrontRank
        {
            get
            {
                return m_showFrontRank;
            }
            set
            {
                // Rank labels are placed in both views; the flag lives in this view model.
                m_showFrontRank = value;
                RaisePropertyChanged("ShowFrontRank");
                UpdateSolutionGraphics();
            }
        }



        /// <summary>
        /// show the parent-genome-child-genome-relationships for all genome_representation that are still in the pool.
        /// </summary>
        public Boolean ShowAllArrows
        {
            get
            {
                return ga.m_showAllArrows;
            }
            set
            {
                // Overrides the selection: while on, every drawn genome with two non-empty parent
                // lists gets arrows in the scatter view.
                ga.m_showAllArrows = value;
                RaisePropertyChanged("ShowAllArrows");
                UpdateSolutionGraphics();
            }
        }
        /// <summary>
        /// show the parent-genome-child-genome-relationships for only selected individual-gnome-representations.
        /// </summary>
        public Boolean ShowArrows
        {
            get
            {
                return ga.m_showArrows;
            }
            set
            {
                // Arrows appear only for genomes in owner.currentArrowGenome while this is true.
                ga.m_showArrows = value;
                RaisePropertyChanged("ShowArrows");
                UpdateSolutionGraphics();
            }
        }

        /// <summary>
        /// show a menu when clicking on a genome-representation
        /// </summary>
        public Boolean ShowMenuOnClick
        {
            get
            {
                return ga.m_showMenuOnClick;
            }
            set
            {
                // Only stored and announced; the click handling that reads it is on the ga side.
                ga.m_showMenuOnClick = value;
                RaisePropertyChanged("ShowMenuOnClick");
            }
        }

        /// <summary>
        /// zoom the viewport camera to a genome-representation when clicking on it
        /// </summary>
        public Boolean ZoomOnClick
        {
            get
            {
                return ga.m_zoomOnClick;
            }
            set
            {
                // Only stored and announced; no redraw follows.
                ga.m_zoomOnClick = value;
                RaisePropertyChanged("ZoomOnClick");
            }
        }


        /// <summary>
        /// height of the genetic distance canvas, depending on the number of inputs
        /// </summary>
        public decimal GeneticDistanceCanvasHeight
        {
            get
            {
                // 18 units per input row, so 4 inputs give 72. Before any inputs exist the height
                // falls back to 15. The property is read-only, so it refreshes only through
                // UpdateUIfields.
                if (ga.Inputs != null)
                {
                    return (decimal)(ga.Inputs.Count * 18);
                }
                else
                {
                    return 15;
                }
            }
        }

        /// <summary>
        /// maximum position of the timeline
        /// </summary>
        public int TimelineMax
        {
            get { return m_timelineMax; }
            set
            {
                // The change check means setting the same maximum again raises nothing.
                if (m_timelineMax != value)
                {
                    m_timelineMax = value;
                    RaisePropertyChanged("TimelineMax");
                }
            }
        }
        /// <summary>
        /// Restore run time from the selected point in time, once the GA has ended.
        /// </summary>
        public int TimelineSliderPosition
        {
            get
            {
                return m_timelineSliderPosition;
            }
            set
            {
                if (m_timelineSliderPosition != value)
                {
                    m_timelineSliderPosition = value;
                    RaisePropertyChanged("TimelineSliderPosition");
                    // ga.SetTimeLine restores the chosen point only after the run has ended and
                    // only for user moves. SetTimeLineRaw clears UIevent first, so its own updates
                    // do not call back into ga.
                    if ((ga.GAActuallyEnded == true) && (UIevent == true)) { ga.SetTimeLine(value); }
                }
            }
        }

        /// <summary>
        /// index of the failed evaluation to restore
        /// </summary>
        public int FailedIndexRestore
        {
            get
            {
                return m_FailedIndexRestore;
            }
            set
            {
                // The change check keeps a repeated value from raising PropertyChanged.
                if (m_FailedIndexRestore != value)
                {
                    m_FailedIndexRestore = value;
                    RaisePropertyChanged("FailedIndexRestore");
                }
            }
        }
        /// <summary>
        /// How many object evaluations have failed so far?
        /// </summary>
        public int FailedIndexMax
        {
            get
            {
                return m_FailedIndexMax;
            }
            set
            {
                // Stored here only, with a change check, and refreshed by UpdateUIfields.
                if (m_FailedIndexMax != value)
                {
                    m_FailedIndexMax = value;
                    RaisePropertyChanged("FailedIndexMax");
                }
            }
        }
        /// <summary>
        /// When one grasshopper solutions takes longer than this, solution cancels with warning
        /// </summary>
        public int timeLimitPerSolution
        {
            get
            {
                return ga.timeLimitPerSolution;
            }
            set
            {
                // Stored on ga only when it differs.
                if (ga.timeLimitPerSolution != value)
                {
                    ga.timeLimitPerSolution = value;
                    RaisePropertyChanged("timeLimitPerSolution");
                }
            }
        }
        /// <summary>
        /// IF Diversify Parameter Option is in use: Include parameter-diversity from (Older )generation Number:  from limit 
        /// </summary>
        public int SensitivityFrom
        {
            get
            {
                return ga.SensitivityFrom;
            }
            set
            {
                // Only stored on ga and announced.
                if (ga.SensitivityFrom != value)
                {
                    ga.SensitivityFrom = value;
                    RaisePropertyChanged("SensitivityFrom");
                }
            }
        }
        /// <summary>
        /// IF Diversify Parameter Option is in use: Include parameter-diversity from (Newer) generation Number: to limit 
        /// </summary>
        public int SensitivityTo
        {
            get
            {
                return ga.SensitivityTo;
            }
            set
            {
                // Only stored on ga and announced.
                if (ga.SensitivityTo != value)
                {
                    ga.SensitivityTo = value;
                    RaisePropertyChanged("SensitivityTo");
                }
            }
        }
        /// <summary>
        /// Number of history/older solutions stored within the solution archive.
        /// </summary>
        public int NoOfHistorySolutions
        {
            get
            {
                return ga.NoOfHistorySolutions;
            }
            set
            {
                if (ga.NoOfHistorySolutions != value)
                {
                    ga.NoOfHistorySolutions = value;
                    RaisePropertyChanged("NoOfHistorySolutions");
                    // After storing the new count, calls ga.RedrawSolutions instead of
                    // UpdateSolutionGraphics.
                    ga.RedrawSolutions();
                }
            }
        }
        /// <summary>
        /// When checked: solutions are displayed by their meshes instead of boxes.
        /// </summary>
        public bool ShowSolutionsMeshes
        {
            get
            {
                return ga.ShowSolutionsMeshes;
            }
            set
            {
                if (ga.ShowSolutionsMeshes != value)
                {
                    // With meshes on, genomes carrying a solutionMesh are drawn as that mesh moved
                    // to their point; the rest stay boxes or tubes.
                    ga.ShowSolutionsMeshes = value;
                    RaisePropertyChanged("ShowSolutionsMeshes");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// when displaying solutions by meshes, solution meshes whose scaled bounding box overlaps an already 
        /// displayed mesh are hidden. This factor scales the bounding box used for that check (0.0 = no check).
        /// </summary>
        public double ReduceMeshDisplayByDistanceSizeFactor
        {
            get
            {
                return ga.ReduceMeshDisplayByDistanceSizeFactor;
            }
            set
            {
                if (ga.ReduceMeshDisplayByDistanceSizeFactor != value)
                {
                    // With factor 0.5, a mesh whose box is 10 units wide is tested with a 5-unit
                    // box centered on its point. Any overlap with a mesh already drawn in the same
                    // redraw hides it; 0 turns the test off.
                    ga.ReduceMeshDisplayByDistanceSizeFactor = value;
                    RaisePropertyChanged("ReduceMeshDisplayByDistanceSizeFactor");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// When viewport-recording is switched on, animation frames are only recorded for every nth generation.
        /// </summary>
        public int FramesPerGeneration
        {
            get
            {
                return ga.FramesPerGeneration;
            }
            set
            {
                if (ga.FramesPerGeneration != value)
                {
                    // Only stored on ga when it differs; no redraw.
                    ga.FramesPerGeneration = value;
                    RaisePropertyChanged("FramesPerGeneration");
                }
            }
        }
        /// <summary>
        /// number of frames recorded before the start of an animation
        /// </summary>
        public int FramesBeforeStart
        {
            get
            {
                return ga.FramesBeforeStart;
            }
            set
            {
                if (ga.FramesBeforeStart != value)
                {
                    // Only stored on ga when it differs.
                    ga.FramesBeforeStart = value;
                    RaisePropertyChanged("FramesBeforeStart");
                }
            }
        }
        /// <summary>
        /// number of frames recorded after the end of an animation
        /// </summary>
        public int FramesAfterStop
        {
            get
            {
                return ga.FramesAfterStop;
            }
            set
            {
                if (ga.FramesAfterStop != value)
                {
                    // Only stored on ga when it differs.
                    ga.FramesAfterStop = value;
                    RaisePropertyChanged("FramesAfterStop");
                }
            }
        }


        /// <summary>
        /// Only used when ShowSolutionsMeshes = true
        /// Use this to scale the Solution After it is generated, to make meshes uniformly sized.
        /// </summary>
        public double scaleSolutionMeshes
        {
            get
            {
                return ga.scaleSolutionMeshes;
            }
            set
            {
                if (ga.scaleSolutionMeshes != value)
                {
                    // Target diagonal length. The redraw scales each solution mesh so its bounding
                    // box diagonal equals this value, times the size factor from the fifth axis in
                    // the scatter view. A value of 10 with a diagonal of 40 and factor 1 scales by
                    // 0.25.
                    ga.scaleSolutionMeshes = value;
                    RaisePropertyChanged("scaleSolutionMeshes");
                    UpdateSolutionGraphics();
                }
            }
        }

        /// <summary>
        /// when ShowSolutionsMeshes == false: a cube with edge length 1.0 is shown as Solution-representation. Scale could be applied to enlarge it to 1.5, 2.5 or change it to 0.2,0.1 or 0.01, etc.
        /// 
        /// </summary>
        public double scaleActual
        {
            get
            {
                return ga.scaleActual;
            }
            set
            {
                if (ga.scaleActual != value)
                {
                    // Box edge before the size factor. History boxes use 0.8 of it, and Preferred
                    // and Marked halos use 1.4 times it as sphere radius.
                    ga.scaleActual = value; RaisePropertyChanged("scaleActual");
                    UpdateSolutionGraphics();
                }
            }
        }

        /// <summary>
        /// transparency of non-front solutions
        /// </summary>
        public double NonFrontTransparency
        {
            get
            {
                return ga.NonFrontTransparency;
            }
            set
            {
                if (ga.NonFrontTransparency != value)
                {
                    // Used as brush opacity for NonFront pools in both views, so 0 makes them
                    // invisible and 1 solid.
                    ga.NonFrontTransparency = value;
                    RaisePropertyChanged("NonFrontTransparency");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// transparency of front solutions
        /// </summary>
        public double FrontTransparency
        {
            get
            {
                return ga.FrontTransparency;
            }
            set
            {
                if (ga.FrontTransparency != value)
                {
                    // Used as brush opacity for Front pools in both views.
                    ga.FrontTransparency = value;
                    RaisePropertyChanged("FrontTransparency");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// transparency of historic viewport solutions (old genomes)
        /// </summary>
        public double HistoryTransparency
        {
            get
            {
                return ga.HistoryTransparency;
            }
            set
            {
                if (ga.HistoryTransparency != value)
                {
                    ga.HistoryTransparency = value;
                    RaisePropertyChanged("HistoryTransparency");
                    // UpdateSolutionGraphics does not read this value; History pools there take
                    // their opacity from GenomesDisplayOpacity. The setter calls
                    // ga.RedrawSolutions instead.
                    ga.RedrawSolutions();
                }
            }
        }
        /// <summary>
        /// current generation as shown in the text box next to the time-line track bar underneath the viewport 
        /// </summary>
        public int TimelineText
        {
            get
            {
                return m_timelineText;
            }
            set
            {
                if (m_timelineText != value)
                {
                    // The change check keeps repeated timeline updates from raising
                    // PropertyChanged.
                    m_timelineText = value;
                    RaisePropertyChanged("TimelineText");
                }
            }
        }

        #region Operator Rates
        /// <summary>
        /// % of genomes that get mutated
        /// </summary>
        public double MutationRate
        {
            get
            {
                // ga stores the complement, so the UI shows 1 - ga.MutationRate: a stored 0.7
                // appears as 0.3.
                return 1 - ga.MutationRate;
            }
            set
            {
                if (ga.MutationRate != 1 - value)
                {
                    // The value is clamped to [0, 1] and then its complement is stored: 0.3 stores
                    // 0.7, 1.4 is clamped to 1 and stores 0, and -0.2 stores 1. The change test
                    // above compares with the unclamped value.
                    ga.MutationRate = 1 - Math.Min(1, Math.Max(value, 0));
                    RaisePropertyChanged("MutationRate");
                }
            }
        }
        /// <summary>
        /// % of genomes that mate together
        /// </summary>
        public double CrossoverRate
        {
            get
            {
                return ga.CrossoverRate;
            }
            set
            {
                if (ga.CrossoverRate != value)
                {
                    // Clamped to [0, 1] before storing, so 1.3 stores 1. The test uses the raw
                    // value, so an out-of-range entry writes the clamped value again.
                    ga.CrossoverRate =Math.Min(1, Math.Max(value, 0));
                    RaisePropertyChanged("CrossoverRate");
                }
            }
        }
        /// <summary>
        /// % of best genomes that get copied into next gen unchanged
        /// </summary>
        public double Elitism
        {
            get
            {
                return ga.Elitism;
            }
            set
            {
                if (ga.Elitism != value)
                {
                    // Same clamping as the crossover rate: 0.5 stays, -1 stores 0.
                    ga.Elitism = Math.Min(1, Math.Max(value, 0));
                    RaisePropertyChanged("Elitism");
                }
            }
        }

        /// <summary>
        /// probability of a mutation event, clamped to [0, 1]
        /// </summary>
        public double MutationProbability
        {
            get
            {
                return ga.MutationProbability;
            }
            set
            {
                if (ga.MutationProbability != value)
                {
                    // Clamped to [0, 1]: 2 stores 1.
                    ga.MutationProbability = Math.Min(1, Math.Max(value, 0));
                    RaisePropertyChanged("MutationProbability");
                }
            }
        }

        /// <summary>
        /// set false if you want to manually produce progenitors for the next generation
        /// </summary>
        public Boolean DynamicSeeding
        {
            get
            {
                return ga.DynamicSeeding;
            }
            set
            {
                if (ga.DynamicSeeding != value)
                {
                    // Only stored when it differs; no redraw.
                    ga.DynamicSeeding = value;
                    RaisePropertyChanged("DynamicSeeding");
                }
            }
        }
        #endregion

        #region Viewport and Export Settings
        /// <summary>
        /// show the grid lines in the 3d view
        /// </summary>
        public Boolean ShowGridLines
        {
            get
            {
                return showGridLines;
            }
            set
            {
                // Kept in this view model rather than on ga, so it starts as true whenever a new
                // view model is built.
                if (showGridLines != value)
                {
                    showGridLines = value;
                    RaisePropertyChanged("ShowGridLines");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// show the coordinate axes in the 3d view
        /// </summary>
        public Boolean ShowCoordinateSystem
        {
            get
            {
                return showCoordinateSystem;
            }
            set
            {
                if (showCoordinateSystem != value)
                {
                    // Also controls the axis labels and the legend boxes of the color and size
                    // axes in the scatter view, and the axis labels in the multi-axe view.
                    showCoordinateSystem = value;
                    RaisePropertyChanged("ShowCoordinateSystem");
                    UpdateSolutionGraphics();
                }
            }
        }
        /// <summary>
        /// switches between the 3d scatter view and the multi-axe view
        /// </summary>
        public Boolean MultiAxeViewOn
        {
            get
            {
                return ga.MultiAxeViewOn;
            }
            set
            {
                ga.MultiAxeViewOn = value;
                RaisePropertyChanged("MultiAxeViewOn");
                // Resets the camera through the owner instead of redrawing here, since the scatter
                // view fills a 100-unit cube while the multi-axe view spreads along X by column
                // width.
                owner.ResetCam();
            }
        }
        /// <summary>
        /// The export toggles below only store on ga and notify; none of them redraws.
        /// </summary>
        public Boolean ExportFront
        {
            get
            {
                return ga.ExportFront;
            }
            set
            {
                ga.ExportFront = value;
                RaisePropertyChanged("ExportFront");
            }
        }
        public Boolean ExportNonFront
        {
            get
            {
                return ga.ExportNonFront;
            }
            set
            {
                ga.ExportNonFront = value;
                RaisePropertyChanged("ExportNonFront");
            }
        }
        public Boolean ExportGeneration
        {
            get
            {
                return ga.ExportGeneration;
            }
            set
            {
                ga.ExportGeneration = value;
                RaisePropertyChanged("ExportGeneration");
            }
        }
        public Boolean ExportParameters
        {
            get
            {
                return ga.ExportParameters;
            }
            set
            {
                ga.ExportParameters = value;
                RaisePropertyChanged("ExportParameters");
            }
        }
        public Boolean ExportObjectives
        {
            get
            {
                return ga.ExportObjectives;
            }
            set
            {
                ga.ExportObjectives = value;
                RaisePropertyChanged("ExportObjectives");
            }
        }
        /// <summary>
        /// first history generation to export, limited to the number of recorded generations
        /// </summary>
        public int ExportFrom
        {
            get
            {
                return ga.ExportFrom;
            }
            set
            {
                if (ga.ExportFrom != value)
                {
                    // Only the upper end is limited: 40 with 25 recorded history generations
                    // becomes 25, while negative values pass through unchanged.
                    ga.ExportFrom = Math.Min(value, ga.m_solutionsArchive_history.Count);
                    RaisePropertyChanged("ExportFrom");
                }
            }
        }
        /// <summary>
        /// last history generation to export, limited to the number of recorded generations
        /// </summary>
        public int ExportTo
        {
            get
            {
                return ga.ExportTo;
            }
            set
            {
                if (ga.ExportTo != value)
                {
                    // Limited to the history count like ExportFrom.
                    ga.ExportTo = Math.Min(value, ga.m_solutionsArchive_history.Count);
                    RaisePropertyChanged("ExportTo");
                }
            }
        }
        /// <summary>
        /// Stored only when the text differs; UpdateUIfields refreshes it.
        /// </summary>
        public string ExportContent
        {
            get
            {
                return ga.ExportContent;
            }
            set
            {
                if (ga.ExportContent != value)
                {
                    ga.ExportContent = value;
                    RaisePropertyChanged("ExportContent");
                }
            }
        }
        /// <summary>
        /// Forwards to ga.runWithinNetwork with a change check.
        /// </summary>
        public Boolean runWithinGHnetwork
        {
            get
            {
                return ga.runWithinNetwork;
            }
            set
            {
                if (ga.runWithinNetwork != value)
                {
                    ga.runWithinNetwork = value;
                    RaisePropertyChanged("runWithinNetwork");
                }
            }
        }
        #endregion
        #endregion

        #region Synchronous Properties

        #region INPC

        /// <summary>
        /// Raised synchronously by the setters here; WPF bindings subscribe to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips the call when nothing has subscribed; handlers run on the calling
        /// thread before the setter continues.
        /// </summary>
        protected void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #endregion

        #region Viewport setup-related

        /// <summary>
        /// Empties every parallel pool list at once, which keeps their indexes aligned. It also
        /// empties the owner's map from shapes to genomes, so old shapes no longer resolve to
        /// genomes.
        /// </summary>
        public void GenomesToDisplayClearPools()
        {
            GenomesToDisplay.Clear();
            GenomesDisplayType.Clear();
            GenomesDisplayShowAtAll.Clear();
            GenomesDisplayRescale.Clear();
            this.owner.GenomesForShapes.Clear();
            GenomesDisplayShowDelaunay.Clear();
            GenomesOfLastGens.Clear();
            GenomesDisplayOpacity.Clear();
            GenomesDisplayShowHypEFitness.Clear();
        }


        /// <summary>
        /// adds a spatial text item used to label the coordinate axes of the 3d view
        /// </summary>
        private void AddAxeTextItem(string text_, double x1, double y1, double z1,
            double x2, double y2, double z2, double x3, double y3, double z3
            , List<BillboardTextItem> BTI, List<SpatialTextItem> STI)
        {
            // Only the spatial list receives an item; BTI is accepted but left unchanged. Text
            // runs along the second vector, with its top facing the third; direction (-1, 0, 0)
            // with up (0, 0, 1) lays the text along the X axis, reading toward the origin.
            STI.Add(new SpatialTextItem()
            {
                Text = text_,
                Position = new Point3D(x1, y1, z1),
                TextDirection = new Vector3D(x2, y2, z2),
                UpDirection = new Vector3D(x3, y3, z3)
            });
        }

        /// <summary>
        /// removes (some of) the previously drawn geometry
        /// </summary>
        public void ClearScreen()
        {
            // remove the ancestor lines

            foreach (List<LinesVisual3D> childcoll in currentAncestorLinesModel)
            {
                // Removes only the visuals held in the current* fields. Grid lines, axes, solution
                // shapes and anything else in view1 stay, unlike UpdateSolutionGraphics, which
                // clears all children.
                foreach (LinesVisual3D child in childcoll)
                {
                    this.owner.view1.Children.Remove(child);
                }
            }
            // The ancestor line list is emptied, but the container fields keep their references,
            // so a later call removes the same objects again and finds them already gone.
            currentAncestorLinesModel.Clear();
            if (currentAncestorArrowContainer != null)
            {
                this.owner.view1.Children.Remove(currentAncestorArrowContainer);
            }

            // remove Delaunay triangulation
            foreach (List<LinesVisual3D> childcoll in currentDelaunayWireFrameModel)
            {
                foreach (LinesVisual3D child in childcoll)
                {
                    this.owner.view1.Children.Remove(child);
                }
            }

            // Surface visuals are removed before both Delaunay lists are emptied, so nothing
            // tracked is left in the viewport.
            foreach (ModelVisual3D child in currentDelaunayModel)
            {
                this.owner.view1.Children.Remove(child);
            }
            currentDelaunayWireFrameModel.Clear();
            currentDelaunayModel.Clear();





            // Text groups are removed but not set to null, so the next redraw replaces the
            // references.
            if (currentBillboardContainer != null)
            {
                this.owner.view1.Children.Remove(currentBillboardContainer);
            }
            if (currentTextGroupContainer != null)
            {
                this.owner.view1.Children.Remove(currentTextGroupContainer);
            }
            if (currentBillboardContainer2 != null)
            {
                this.owner.view1.Children.Remove(currentBillboardContainer2);
            }
        }

        /// <summary>
        /// Builds five slots, one per display axis: X, Y, Z, color and size. Each slot holds the
        /// index of the output flagged for that axis, or -1 when none is flagged.
        /// </summary>
        public int[] getDisplayObjectives()
        {
            int[] ret = new int[5];
            for (int i = 0; i < 5; i++)
            {
                ret[i] = -1;
            }



            int obji = 0;
            // When several outputs flag the same axis, the last one wins: outputs 0 and 2 both on
            // axis 1 give ret[0] = 2. One output can fill several slots.
            foreach(GHGA_NumParameters obj in this.ga.Outputs)
            {
                if (obj.ShowOnAxe1)
                {
                    ret[0] = obji;
                }
                if (obj.ShowOnAxe2)
                {
                    ret[1] = obji;
                }
                if (obj.ShowOnAxe3)
                {
                    ret[2] = obji;
                }
                if (obj.ShowOnAxe4)
                {
                    ret[3] = obji;
                }
                if (obj.ShowOnAxe5)
                {
                    ret[4] = obji;
                }
                obji++;
            }
            return ret;
        }

        /// <summary>
        /// Moves the slider and text box to a history entry without triggering ga.SetTimeLine. gen
        /// is a 1-based history count and can also set the slider maximum.
        /// </summary>
        public void SetTimeLineRaw(int gen, Boolean setMax = true)
        {
            #region Set Timelines

            // Negative generation counts are treated as 0.
            gen = Math.Max(0, gen);

            // While false, TimelineSliderPosition stores the value but skips ga.SetTimeLine.
            UIevent = false; //Prevent infinite looping 
            // With setMax false, as animateHistory passes, the slider range stays as it was.
            if (setMax) { TimelineMax = Math.Max(0, gen); }

            int genno = 0;
            // gen counts history entries from 1, so gen 3 reads genNo_history[2], and gen 0 and
            // gen 1 both read entry 0. With no history, text and slider show 0.
            if (this.ga.genNo_history.Count > 0)
            {
                genno = this.ga.genNo_history[Math.Max(0, gen - 1)];
            }

           
            // Both receive the recorded generation number rather than gen: genNo_history[2] = 40
            // puts the slider at 40.
            TimelineText = genno;
            TimelineSliderPosition = genno;
            
            UIevent = true; //Resume correct looping
            #endregion
        }

        /// <summary>
        /// turns the camera around the scene frame by frame, optionally capturing each frame to file
        /// </summary>
        public void AnimateViewportTurntable(double deltaAngle, int startFrame, int endFrame)
        {
            // Frames run from startFrame to endFrame - 1, and frame i sits at angle i *
            // deltaAngle. A later call can continue the same orbit by starting where the last one
            // stopped.
            for (int i = startFrame; i < endFrame; i++)
            {
                setViewportTurntableFrame(deltaAngle, i);
                // Each frame is captured at twice the control's pixel size into the default
                // capture folder. While that folder is missing, the user is asked again on every
                // frame.
                if (ga.CaptureViewportToFileOnUpdate == true)
                {
                    takeHiResScreenShot(2.0);
                }

                // Delay
                System.Threading.Thread.Sleep(50);
                // The loop runs on the calling thread, so the viewport can only repaint during
                // these message pumps after the 50 ms pause.
                Application.DoEvents(); // forces form to repaint 
            }
        }
        /// <summary>
        /// places the camera on a circle around the scene for the given frame
        /// </summary>
        public void setViewportTurntableFrame(double deltaAngle, int frame, double radius = -1.0, double zPos = -1.0)
        {
            // Center of the 100-unit display cube at a height of 45; every frame looks at this
            // point.
            Point3D cameraLookAt = new Point3D(50, 50, 45);

            Point3D cameraCurrentPositon = this.owner.view1.Camera.Position;
            // -1 is the sentinel for both optional arguments. It keeps the camera's current
            // height, and it takes the camera's current horizontal distance from the center as the
            // radius.
            if (zPos == -1)
            {
                zPos = cameraCurrentPositon.Z;
            }
            if (radius == -1)
            {
                // The distance is measured with the camera moved to the look-at height, so only
                // the horizontal offset counts: a camera at (50, 250, 120) gives radius 200.
                radius = Point3DExtensions.DistanceTo(cameraLookAt, new Point3D(cameraCurrentPositon.X, cameraCurrentPositon.Y, cameraLookAt.Z));
            }

            // The angle deltaAngle * frame goes through sin for X and cos for Y, so frame 0 sits
            // on the +Y side. With radius 200, deltaAngle π/2 and frame 1, the camera moves to
            // (250, 50, zPos).
            Point3D p = new Point3D(cameraLookAt.X + radius * Math.Sin(deltaAngle * ((double)frame)), cameraLookAt.Y + radius * Math.Cos(deltaAngle * ((double)frame)), zPos);

            this.owner.view1.Camera.Position = p;
            // The look direction points from the camera to the center and Z stays up, so the view
            // does not roll while orbiting.
            this.owner.view1.Camera.LookDirection = new Vector3D(cameraLookAt.X - p.X, cameraLookAt.Y - p.Y, cameraLookAt.Z - p.Z);
            this.owner.view1.Camera.UpDirection = new Vector3D(0, 0, 1);
        }





        /// <summary>
        /// saves a high resolution png screenshot of the interface
        /// </summary>
        public void takeHiResScreenShot(double resolutionFactor, string pathParam = "", String filenameParam = "")
        {

            // The default folder sits next to the Grasshopper file and is named OctopusCaptures_
            // followed by the file name, so model.gh in folder D gives
            // D\OctopusCaptures_model.gh\.
            string filepath = ga.getGHFilename();
            string directory = Path.GetDirectoryName(filepath);
            string filenam = Path.GetFileName(filepath);
            string path = (@directory +"\\OctopusCaptures_"+  filenam  + "\\") ;
            // The name joins year, month, day, hour, minute and second without zero padding, so 9
            // h 5 min 7 s ends in _957.
            string filename="frame_" + System.DateTime.Now.Year + System.DateTime.Now.Month 
                   + System.DateTime.Now.Day 
                   + "_" + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second + ".png";

            // Non-empty arguments override the default folder and name; animateHistory uses this
            // to write numbered frames into its own folder.
            if (pathParam != "") { path = pathParam; }
            if (filenameParam != "") { filename = filenameParam; }


            // A missing folder is created only after the user agrees. No is the default button,
            // and it returns without saving.
            if (!System.IO.Directory.Exists(path))
            {
                if (MessageBox.Show("Animation-folder not existing.\nCreate folder \n" + path + "\n?",
                "Create Folder?",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2
                ) == DialogResult.Yes)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    return;
                }
            }
            try
            {
                // Bitmap size and DPI both scale with resolutionFactor, so factor 2 renders a 600
                // by 400 control to 1200 by 800 pixels at 192 DPI with the same layout.
                RenderTargetBitmap bmp = new RenderTargetBitmap((int)(this.owner.ActualWidth * resolutionFactor), (int)(this.owner.ActualHeight * resolutionFactor), 96 * resolutionFactor, 96 * resolutionFactor, PixelFormats.Default);
                // Renders the whole owner control, so panels around the viewport are in the image
                // as well.
                bmp.Render(owner);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                System.IO.FileStream outStream = System.IO.File.Open(path+"\\"+filename, FileMode.OpenOrCreate);
                encoder.Save(outStream);
                outStream.Close();
            }
            catch (Exception e)
            {
                // Render or save errors are shown in a WPF message box with message, stack trace,
                // inner exception and source, and the method returns normally.
                System.Windows.MessageBox.Show("Error when rendering Octopus Interface to png bitmap\n" + e.Message + e.StackTrace + e.InnerException + e.Source);
            }
        }

        /// <summary>
        /// Populates a new folder with png frames that step through the recorded history 
        /// while the camera turns around the scene.
        /// </summary>
        public void animateHistory()
        {
            #region chooseFolder
            // The animation folder goes under the history directory and is named after the
            // Grasshopper file plus a timestamp, so each call writes into a new folder.
            string folderPath = ga.getHistoryDir();
            string filepath = ga.getGHFilename();
            folderPath = folderPath + "\\OctopusAnimation_" + Path.GetFileName(filepath) + "_" + System.DateTime.Now.Year + System.DateTime.Now.Month
                + System.DateTime.Now.Day + "_" + System.DateTime.Now.Hour + System.DateTime.Now.Minute + System.DateTime.Now.Second;


            // Because the name carries the time, the folder is normally new and the user is asked.
            // No cancels the whole animation.
            if (!System.IO.Directory.Exists(folderPath))
            {
                if (MessageBox.Show("Animation-folder not existing.\nCreate folder \n" + folderPath + "\n?",
                "Create Folder?",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2
                ) == DialogResult.Yes)
                {
                    Directory.CreateDirectory(folderPath);
                }
                else
                {
                    return;
                }
            }


            #endregion


            #region prepareActualAnimation
            // cpDist starts at 450 but is replaced below by the camera's current horizontal
            // distance.
            double cpDist = 450;
            // The camera turns 0.013 radians per frame, about 0.74 degrees, so 133 frames turn
            // about 99 degrees.
            double cpAngle = 0.013;
            int generation = 0;
            // Timing: three frames per generation, five extra frames before the first step, and
            // 100 frames held on the last generation.
            double framesPerGeneration = 3;
            int delayInFrames = 5;
            // -1 makes the first pass load generation 0.
            int lastGenerationShown = -1;
            int lastFramesToShow = 100;

            Point3D cameraLookAt = new Point3D(50, 50, 45);

            Point3D cameraCurrentPositon = owner.view1.Camera.Position;
            double cpZ = cameraCurrentPositon.Z;
            cpDist = Point3DExtensions.DistanceTo(cameraLookAt, new Point3D(cameraCurrentPositon.X, cameraCurrentPositon.Y, cameraLookAt.Z));


            // Frame count is (history count - 1) * 3 + 5 + 100, plus one because the bound is
            // inclusive: 10 recorded generations give 133 frames, numbered 0 to 132.
            for (int a = 0; a <= ((this.ga.m_solutionsArchive_history.Count - 1) * framesPerGeneration + delayInFrames + lastFramesToShow); a++)
            {
                // A generation is loaded only when the counter has moved and is still inside the
                // history. After the last one, the remaining frames keep it and only the camera
                // turns.
                if (generation < this.ga.m_solutionsArchive_history.Count && generation != lastGenerationShown)
                {
                    // SetTimeLineRaw gets generation + 1 because it reads genNo_history from 1,
                    // and false keeps the slider maximum; ga.SetTimeLine gets the 0-based index.
                    SetTimeLineRaw((int)(generation + 1), false);
                    ga.SetTimeLine(generation);
                    lastGenerationShown = generation;
                }
                // Same orbit as setViewportTurntableFrame: sin for X, cos for Y, at the camera's
                // original height.
                Point3D p = new Point3D(cameraLookAt.X + cpDist * Math.Sin(cpAngle * ((double)a)), cameraLookAt.Y + cpDist * Math.Cos(cpAngle * ((double)a)), cpZ);

                owner.view1.Camera.Position = p;
                owner.view1.Camera.LookDirection = new Vector3D(cameraLookAt.X - p.X, cameraLookAt.Y - p.Y, cameraLookAt.Z - p.Z);
                owner.view1.Camera.UpDirection = new Vector3D(0, 0, 1);





                Application.DoEvents(); // forces form to repaint 
                // Each frame is saved at twice the control size into the animation folder as
                // frame_<a>.png, from frame_0.png upward.
                takeHiResScreenShot(2.0, folderPath, "frame_" + (a) + ".png");

         
                // Math.Max(1, a - 5) holds the value at 1 for the first frames, so the first step
                // happens at a = 8, where 8 - 5 = 3. Generation 0 shows on frames 0 to 8, and each
                // later generation on three frames.
                if((Math.Max(1,a-delayInFrames))%framesPerGeneration==0)
                {
                    generation++;
                }
            }
            #endregion

        }

        #endregion

        #region Archive POolMemory
        


        /// <summary>
        /// Sorts A by the keys in k and leaves k unchanged. h is a copy of the keys, and
        /// Array.Sort(keys, items) moves A's entries along with them. With k = {0.8, 0.2, 0.5} and
        /// A = {0, 1, 2}, A becomes {1, 2, 0}. A must be at least as long as k.
        /// </summary>
        protected void SortList(double[] k, ref double[] A)
        {
            double[] h = new double[k.Length - 1 + 1];
            Array.Copy(k, h, k.Length);
            Array.Sort(h, A);
        }


        /// <summary>
        /// passes the actual genomes to be displyed into the viewport
        /// </summary>
        /// <param name="setVisibleIndividualsSolutionMeshVisibilityTo">-2 = don't alter individual visibility. -1: toggle visibility of all individuals. 0: Hide all individuals. Positive values: show all individuals</param>
        public void UpdateSolutionGraphics(int setVisibleIndividualsSolutionMeshVisibilityTo = -2)
        {
            // One try wraps both views. An exception stops the redraw part-way, leaves whatever
            // was already added to view1, and is written to the Rhino command line.
            try 
            { 
            // Scatter view: up to five objectives drive X, Y, Z, color and box size inside a
            // 100-unit cube. The else branch draws one tube per genome across parallel axes
            // instead.
            if (!MultiAxeViewOn)
            {
                 
                // rp is the mesh overlap factor, and 0 or less turns the overlap test off. rpb is
                // a second switch for the same test and stays true here.
                double rp = ga.ReduceMeshDisplayByDistanceSizeFactor;
                bool rpb = true;
                
                

                // Clears every child of view1, including the visuals ClearScreen tracks, so the
                // current* fields are reassigned further down.
                owner.view1.Children.Clear();

                // A new light is added first because the clear removed the previous one.
                SunLight s = new SunLight();
                owner.view1.Children.Add(s);

                #region Coordinate System
                // make the grid lines
                if (this.showGridLines == true)
                {
                    // One translucent grey material at 20 % opacity, shared by all three grid
                    // planes on both faces.
                    DiffuseMaterial sDef = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 128, 128)) { Opacity = 0.2 });
                    GridLinesVisual3D gridLine2 = new GridLinesVisual3D();
                    // Floor plane: centered at (50, 50, 0) and spanning 100 by 100, it covers x
                    // and y from 0 to 100.
                    gridLine2.Center = new Point3D(50, 50, 0);
                    gridLine2.Normal = new Vector3D(0, 0, 1);
                    gridLine2.LengthDirection = new Vector3D(1, 0, 0);
                    gridLine2.Width = 100;
                    gridLine2.Length = 100;

                    gridLine2.Material = sDef;
                    gridLine2.BackMaterial = sDef;
                    owner.view1.Children.Add(gridLine2);





                    GridLinesVisual3D gridLine3 = new GridLinesVisual3D();
                    // Back wall on the plane y = 0, covering x and z from 0 to 100.
                    gridLine3.Center = new Point3D(50, 0, 50);
                    gridLine3.Normal = new Vector3D(0, 1, 0);
                    gridLine3.LengthDirection = new Vector3D(1, 0, 0);
                    gridLine3.Width = 100;
                    gridLine3.Length = 100;

                    gridLine3.Material = sDef;
                    gridLine3.BackMaterial = sDef;
                    owner.view1.Children.Add(gridLine3);

                    GridLinesVisual3D gridLine4 = new GridLinesVisual3D();
                    // Side wall on the plane x = 0, covering y and z from 0 to 100.
                    gridLine4.Center = new Point3D(0, 50, 50);
                    gridLine4.Normal = new Vector3D(1, 0, 0);
                    gridLine4.LengthDirection = new Vector3D(0, 1, 0);
                    gridLine4.Width = 100;
                    gridLine4.Length = 100;

                    gridLine4.Material = sDef;
                    gridLine4.BackMaterial = sDef;
                    owner.view1.Children.Add(gridLine4);
                }

                // make the cordinate system axes
                if (this.showCoordinateSystem == true)
                {
                    // Axes run 110 units, 10 past the cube edge, near where the maximum-value
                    // labels sit at 105. X is red, Y and Z are green, all half transparent.
                    HelixToolkit.Wpf.ArrowVisual3D a3d = new HelixToolkit.Wpf.ArrowVisual3D();
                    a3d.Point1 = new Point3D(0, 0, 0);
                    a3d.Point2 = new Point3D(110, 0, 0);
                    a3d.Diameter = 0.8;

                    DiffuseMaterial sDef = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 0, 0)) { Opacity = 0.5 });
                    a3d.Material = sDef;
                    owner.view1.Children.Add(a3d);



                    HelixToolkit.Wpf.ArrowVisual3D a3d2 = new HelixToolkit.Wpf.ArrowVisual3D();
                    a3d2.Point1 = new Point3D(0, 0, 0);
                    a3d2.Point2 = new Point3D(0, 110, 0);
                    a3d2.Diameter = 0.8;

                    DiffuseMaterial sDef2 = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Colors.Green) { Opacity = 0.5 });
                    a3d2.Material = sDef2;
                    owner.view1.Children.Add(a3d2);



                    HelixToolkit.Wpf.ArrowVisual3D a3d3 = new HelixToolkit.Wpf.ArrowVisual3D();
                    a3d3.Point1 = new Point3D(0, 0, 0);
                    a3d3.Point2 = new Point3D(0, 0, 110);
                    a3d3.Diameter = 0.8;

                    DiffuseMaterial sDef3 = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Colors.Green) { Opacity = 0.5 });
                    a3d3.Material = sDef3;
                    owner.view1.Children.Add(a3d3);
                }
                #endregion
                #region ComputeMaxs and Mins etc
                // don't do anything if there is no data available
                if (GenomesToDisplay == null) { return; }
                // These returns come after the light, grid and axes are added, so an empty pool
                // list still shows an empty frame. Only the first genome of the first pool is
                // checked for objectives.
                if (GenomesToDisplay.Count == 0) { return; }
                if (GenomesToDisplay[0] == null) { return; }
                if (GenomesToDisplay[0].Count == 0) { return; }
                if (GenomesToDisplay[0][0]._objectives == null) { return; }

                // di maps each display axis to an output index, or -1 when the axis is unused.
                int[] di = getDisplayObjectives();
                // Span for axes 1 to 3: the smallest value maps to 0 and the largest to 100.
                double maximumSize = 100;
                // Maxima start at MinValue and minima at MaxValue, so the first value sets both. A
                // value left unchanged means no pool gave data for that axis.
                double maxo1 = double.MinValue;
                double maxo2 = double.MinValue;
                double maxo3 = double.MinValue;
                double maxo4 = double.MinValue;
                double maxo5 = double.MinValue;
                double mino1 = double.MaxValue;
                double mino2 = double.MaxValue;
                double mino3 = double.MaxValue;
                double mino4 = double.MaxValue;
                double mino5 = double.MaxValue;
                double c1 = double.MinValue;
                double c2 = double.MinValue;
                double c3 = double.MinValue;
                double c4 = double.MinValue;
                double c5 = double.MinValue;
                
                // The range comes only from pools that are shown and marked for rescaling; all
                // shown pools are then drawn with it.
                for (int visualsind = 0; visualsind < GenomesToDisplay.Count; visualsind++)
                // only go through the displayed genomes
                {
                    if (GenomesDisplayShowAtAll[visualsind] && GenomesDisplayRescale[visualsind])
                    { // compute for each cluster individually
                        for (int i = 0; i < GenomesToDisplay[visualsind].Count(); i++)
                        {
                            Genome gg = GenomesToDisplay[visualsind][i];
                            // A genome without objectives or genes ends the scan of its pool;
                            // genomes after it in that pool are not counted.
                            if (gg._objectives.Count == 0 || gg.m_genes.Count == 0)
                            {
                                break;
                            }
                            if (di[0] != -1 && gg._objectives.Count > di[0])
                            {
                                // With CheckMax set, values above the output's maxVal count as
                                // maxVal for the maximum, while the minimum uses the raw value.
                                // Values 10, 40 and 900 with maxVal 100 give the range 10 to 100.
                                c1 = ga.Outputs[di[0]].CheckMax ? Math.Min(((double)(gg._objectives[di[0]].value)), ga.Outputs[di[0]].maxVal) : ((double)(gg._objectives[di[0]].value));
                                maxo1 = Math.Max(maxo1, c1);
                                mino1 = Math.Min(mino1, ((double)gg._objectives[di[0]].value));
                            }
                            if (di[1] != -1 && gg._objectives.Count > di[1])
                            {
                                c2 = ga.Outputs[di[1]].CheckMax ? Math.Min(((double)(gg._objectives[di[1]].value)), ga.Outputs[di[1]].maxVal) : ((double)(gg._objectives[di[1]].value));
                                maxo2 = Math.Max(maxo2, c2);
                                mino2 = Math.Min(mino2, ((double)gg._objectives[di[1]].value));
                            }
                            if (di[2] != -1 && gg._objectives.Count > di[2])
                            {
                                c3 = ga.Outputs[di[2]].CheckMax ? Math.Min(((double)(gg._objectives[di[2]].value)), ga.Outputs[di[2]].maxVal) : ((double)(gg._objectives[di[2]].value));
                                maxo3 = Math.Max(maxo3, c3);
                                mino3 = Math.Min(mino3, ((double)gg._objectives[di[2]].value));
                            }
                            if (di[3] != -1 && gg._objectives.Count > di[3])
                            {
                                c4 = ga.Outputs[di[3]].CheckMax ? Math.Min(((double)(gg._objectives[di[3]].value)), ga.Outputs[di[3]].maxVal) : ((double)(gg._objectives[di[3]].value));
                                maxo4 = Math.Max(maxo4, c4);
                                mino4 = Math.Min(mino4, ((double)gg._objectives[di[3]].value));
                            }
                            if (di[4] != -1 && gg._objectives.Count > di[4])
                            {
                                c5 = ga.Outputs[di[4]].CheckMax ? Math.Min(((double)(gg._objectives[di[4]].value)), ga.Outputs[di[4]].maxVal) : ((double)(gg._objectives[di[4]].value));
                                maxo5 = Math.Max(maxo5, c5);
                                mino5 = Math.Min(mino5, ((double)gg._objectives[di[4]].value));
                            }
                            
                        }
                    }
                }
                // Axes with no data fall back to 0 to 100 for axes 1 to 3, 0 to 250 for the color
                // axis, and 0 to 1 for the size axis.
                if (mino1 == double.MaxValue) { mino1 = 0; }
                if (mino2 == double.MaxValue) { mino2 = 0; }
                if (mino3 == double.MaxValue) { mino3 = 0; }
                if (mino4 == double.MaxValue) { mino4 = 0; }
                if (mino5 == double.MaxValue) { mino5 = 0; }
                if (maxo1 == double.MinValue) { maxo1 = 100; }
                if (maxo2 == double.MinValue) { maxo2 = 100; }
                if (maxo3 == double.MinValue) { maxo3 = 100; }
                if (maxo4 == double.MinValue) { maxo4 = 250; }
                if (maxo5 == double.MinValue) { maxo5 = 1; }
                // Scale factors: axes 1 to 3 map their range onto 100 units, the color axis onto
                // 250 and the size axis onto 1. A range of 20 to 70 gives cc1 = 2, so a value of
                // 45 lands at (45 - 20) * 2 = 50.
                double cc1 = maximumSize / (maxo1 - mino1);
                double cc2 = maximumSize / (maxo2 - mino2);
                double cc3 = maximumSize / (maxo3 - mino3);
                double cc4 = 250 / (maxo4 - mino4);
                double cc5 = (1 / (maxo5 - mino5));

                // A zero range would divide by zero, so the axis is scaled from 0 instead. All
                // values 5 give cc1 = 100 / 5 = 20 and place them at 100; all values 0 use a
                // divisor of 1.
                if (maxo1 == mino1) { cc1 = maximumSize / (maxo1 != 0 ? maxo1 : 1); mino1 = 0; }
                if (maxo2 == mino2) { cc2 = maximumSize / (maxo2 != 0 ? maxo2 : 1); mino2 = 0; }
                if (maxo3 == mino3) { cc3 = maximumSize / (maxo3 != 0 ? maxo3 : 1); mino3 = 0; }
                if (maxo4 == mino4) { cc4 = 250 / (maxo4 != 0 ? maxo4 : 1); mino4 = 0; }
                if (maxo5 == mino5) { cc5 = (1 / (maxo5 != 0 ? maxo5 : 1)); mino5 = 0; }



                // add the texts for the axes
                double textScaling = 5;
                // Texts stand 5 units high. Maximum labels sit 5 units short of the 110-unit axis
                // tips, at 105, and minimum labels 15 units from the origin.
                double textOffsetFromAxis = 5;
                double fixedPointInAxis = 15;
                // BTI stays empty because AddAxeTextItem writes only to STI; it is still attached
                // to the billboard group below.
                List<BillboardTextItem> BTI = new List<BillboardTextItem>();
                List<SpatialTextItem> STI = new List<SpatialTextItem>();
                if (this.showCoordinateSystem == true)
                {
                    // Each axis with an objective gets a maximum label near its end, prefixed by
                    // the output name when it has one, and a minimum label near the origin; both
                    // are rounded to 2 decimals.
                    if (di[0] != -1 && this.ga.Outputs.Count > di[0])
                    {
                        AddAxeTextItem(
                            (ga.Outputs[di[0]].givenName != "" ? (this.ga.Outputs[di[0]].givenName + ": " + Math.Round(maxo1, 2) + " ") : ("" + Math.Round(maxo1, 2) + " ")),
                            110 - textOffsetFromAxis, 0, textScaling,
                            -1, 0, 0, 0, 0, 1, BTI, STI);
                        AddAxeTextItem(Math.Round(mino1,2) +" ", fixedPointInAxis, 0, textScaling,
                            -1, 0, 0, 0, 0, 1, BTI, STI);
                    }

                    // Y-axis labels run along -Y with Z up, so they read along that axis.
                    if (di[1] != -1 && this.ga.Outputs.Count > di[1])
                    {
                        AddAxeTextItem(this.ga.Outputs[di[1]].givenName != "" ? (this.ga.Outputs[di[1]].givenName + ": " + Math.Round(maxo2, 2) + " ") : ("" + Math.Round(maxo2, 2) + " "),
                            0, 110 - textOffsetFromAxis, textScaling,
                           0, -1, 0, 0, 0, 1, BTI, STI);
                        AddAxeTextItem(Math.Round(mino2,2) + " ", 0, fixedPointInAxis, textScaling,
                            0, -1, 0, 0, 0, 1, BTI, STI);
                    }

                    // Z-axis labels run up the axis with +X as their up direction.
                    if (di[2] != -1 && this.ga.Outputs.Count > di[2])
                    {
                        AddAxeTextItem(this.ga.Outputs[di[2]].givenName != "" ? (this.ga.Outputs[di[2]].givenName + ": " + Math.Round(maxo3, 2) + " ") : ("" + Math.Round(maxo3, 2) + " "),
                             textScaling, 0, 110 - textOffsetFromAxis,
                             0, 0, 1, 1, 0, 0, BTI, STI);
                        AddAxeTextItem(Math.Round(mino3,2) + " ", textScaling, 0, fixedPointInAxis,
                            0, 0, 1, 1, 0, 0, BTI, STI);
                    }

                    // Color axis labels lie along X at twice the text height, z = 10: the maximum
                    // at x = 105, and the minimum plus name at x = 85. A green box at x = 87 and a
                    // red box at x = 107 mark the low and high ends of the color scale.
                    if (di[3] != -1 && this.ga.Outputs.Count > di[3])
                    {
                        AddAxeTextItem(Math.Round(maxo4,2) + " ", 110 - textOffsetFromAxis, 0, 2 * textScaling,
                            -1, 0, 0, 0, 0, 1, BTI, STI);
                        AddAxeTextItem(Math.Round(mino4,2) + (ga.Outputs[di[3]].givenName != "" ? " : " : "") + ga.Outputs[di[3]].givenName, 90 - textOffsetFromAxis, 0, 2 * textScaling,
                            -1, 0, 0, 0, 0, 1, BTI, STI);

                        Point3D axe4p1Traffic = new Point3D(92 - textOffsetFromAxis, 0, 2 * textScaling - 2.5);
                        Point3D axe4p2Traffic = new Point3D(112 - textOffsetFromAxis, 0, 2 * textScaling - 2.5);
                        MeshBuilder sphereBuilder1 = new MeshBuilder();
                        GeometryModel3D sphereGeometry1 = new GeometryModel3D();
                        sphereBuilder1.AddBox(axe4p1Traffic,1.2,1.2,1.2);
                        System.Windows.Media.Color newemperatureColor = System.Windows.Media.Color.FromRgb(1, 254, 1) ;
                        sphereGeometry1 = new GeometryModel3D(sphereBuilder1.ToMesh(), new DiffuseMaterial(new SolidColorBrush(newemperatureColor)));
                        ModelUIElement3D sphereVisual1 = new ModelUIElement3D();
                        sphereVisual1.Model = sphereGeometry1;
                        this.owner.view1.Children.Add(sphereVisual1);

                        MeshBuilder sphereBuilder2 = new MeshBuilder();
                        GeometryModel3D sphereGeometry2 = new GeometryModel3D();
                        sphereBuilder2.AddBox(axe4p2Traffic, 1.2, 1.2, 1.2);
                        newemperatureColor = System.Windows.Media.Color.FromRgb(254, 1, 1);
                        sphereGeometry2 = new GeometryModel3D(sphereBuilder2.ToMesh(), new DiffuseMaterial(new SolidColorBrush(newemperatureColor)));
                        ModelUIElement3D sphereVisual2 = new ModelUIElement3D();
                        sphereVisual2.Model = sphereGeometry2;

                        this.owner.view1.Children.Add(sphereVisual2);
                    }

                    // Size axis labels sit on the third row, z = 15. A 1.8 box by the minimum
                    // label and a 0.6 box by the maximum label show that larger values draw
                    // smaller shapes.
                    if (di[4] != -1 && this.ga.Outputs.Count > di[4])
                    {
                        AddAxeTextItem(Math.Round(maxo5,2) + " ", 110 - textOffsetFromAxis, 0, 3 * textScaling,
                        -1, 0, 0, 0, 0, 1, BTI, STI);
                        AddAxeTextItem(Math.Round(mino5,2) +(ga.Outputs[di[4]].givenName != "" ? " : " : "")+ ga.Outputs[di[4]].givenName,  90 - textOffsetFromAxis, 0, 3 * textScaling,
                        -1, 0, 0, 0, 0, 1, BTI, STI);

                        Point3D axe5p2Traffic = new Point3D(112 - textOffsetFromAxis, 0, 3 * textScaling - 2.5);
                        Point3D axe5p1Traffic = new Point3D(92 - textOffsetFromAxis, 0, 3 * textScaling - 2.5);


                        MeshBuilder sphereBuilder1 = new MeshBuilder();
                        GeometryModel3D sphereGeometry1 = new GeometryModel3D();
                        sphereBuilder1.AddBox(axe5p1Traffic, 1.8, 1.8, 1.8);
                        System.Windows.Media.Color newemperatureColor = System.Windows.Media.Color.FromRgb(100, 100, 100);


                        DiffuseMaterial dm= new DiffuseMaterial(new SolidColorBrush(newemperatureColor));
                        // The opacity is set on the shared brush, so both legend visuals are half
                        // transparent. The builder is reused, so the second visual contains both
                        // boxes.
                        dm.Brush.Opacity = 0.5;

                        sphereGeometry1 = new GeometryModel3D(sphereBuilder1.ToMesh(), dm);
                        ModelUIElement3D sphereVisual1 = new ModelUIElement3D();
                                               sphereVisual1.Model = sphereGeometry1;
                        this.owner.view1.Children.Add(sphereVisual1);

                        sphereBuilder1.AddBox(axe5p2Traffic, 0.6, 0.6, 0.6);
                        sphereGeometry1 = new GeometryModel3D(sphereBuilder1.ToMesh(),dm);
                        sphereVisual1 = new ModelUIElement3D();
                        sphereVisual1.Model = sphereGeometry1;
                        
                        this.owner.view1.Children.Add(sphereVisual1);
                    }

                }
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                #endregion
                #region prepare Graph of Selected Front-Elements
                // positions used for the reference rectangles
                List<Point3D> points = new List<Point3D>();
                #region Add Texts
                // Add the texts, because one text holder can contain many texts, the geometry creation is 
                // as efficient as possbile
                TextGroupVisual3D tVis = new TextGroupVisual3D();
                // One group visual holds all axis labels; STI is complete at this point and gets
                // no more items.
                tVis.Items = STI;
                BillboardTextGroupVisual3D bVis = new BillboardTextGroupVisual3D();
                bVis.Items = BTI;
                tVis.Height = textScaling;
                tVis.FontSize = 32;
                tVis.IsDoubleSided = true;
                bVis.FontSize = 14;
                this.owner.view1.Children.Add(tVis);
                this.owner.view1.Children.Add(bVis);
                // Stored so ClearScreen can remove these text groups later without a full redraw.
                currentBillboardContainer = bVis;
                currentTextGroupContainer = tVis;

                #endregion
                #region Iterate through genomes
                // container receives every solution shape and halo, containerAncestors the parent
                // arrows, and containerAncestorsText the rank and HypE labels; all three join
                // view1 after the loop.
                ContainerUIElement3D container = new ContainerUIElement3D();
                ContainerUIElement3D containerAncestors = new ContainerUIElement3D();
                BillboardTextGroupVisual3D containerAncestorsText = new BillboardTextGroupVisual3D();
                // solutionPoses collects the points of genomes drawn as meshes. occPos collects
                // the bounds of meshes already placed in this pass, for the overlap test.
                List<Point3D> solutionPoses = new List<Point3D>();
                List<System.Windows.Media.Media3D.Rect3D> occPos = new List<Rect3D>();
                for (int visualsind = 0; visualsind < GenomesToDisplay.Count(); visualsind++)
                {

                    // get all the 2d points of the Pareto-nondominated solutions
                    // necessary for the Dalaunay triangulation
                    List<Point3D> vert = new List<Point3D>();
                    // vert keeps points flattened to z = 0 for the 2D front line, and vert2d keeps
                    // the full 3D points for the Delaunay surface. Both are filled only for pools
                    // with GenomesDisplayShowDelaunay set.
                    List<Point3D> vert2d = new List<Point3D>();


                    // Hidden or empty pools add no shapes; their front line and surface steps
                    // below still run and find fewer than three points.
                    if (GenomesDisplayShowAtAll[visualsind] && GenomesToDisplay[visualsind].Count > 0)
                    { // show all genomes 
                        int whichGen = 0;
                        foreach (Genome gg in GenomesToDisplay[visualsind])
                        {
                            // A genome without objectives or genes stops drawing the rest of this
                            // pool.
                            if (gg._objectives.Count == 0 || gg.m_genes.Count == 0)
                            {
                                break;
                            }
                            whichGen++;

                            #region PopulateObjectiveValues and calculate Positions
                            List<double> o = new List<double>();
                            // One value per display axis. Axes without an objective, or with an
                            // index past the genome's objectives, read 0.
                            for (int i = 0; i < 5; i++)
                            {
                                if (di[i] != -1 && gg._objectives.Count > di[i])
                                {
                                    o.Add((double)gg._objectives[di[i]].value);
                                }
                                else
                                {
                                    o.Add(0);
                                }
                            }
                            
                            // Color axis: height runs from 0 to 250 over the value range and
                            // becomes the red channel; c1i = 254 - height is the green channel,
                            // and blue stays 0. A mid-range value gives height 125 and color (125,
                            // 129, 0).
                            double height = (o[3] - mino4) * cc4;
                            double c1i = 254 - height;
                            double c2i = 0;
                            // With no color objective, di[3] is -1 and the count test holds for
                            // any genome, so Front pools get 30 and History pools 210. Front and
                            // NonFront then use the fixed color (150, 30, 30) anyway, so this
                            // height only reaches displayPos[3].
                            if (di[3] == -1 && gg._objectives.Count > di[3])
                            {
                                if (GenomesDisplayType[visualsind] == DisplayType.Front)
                                {
                                    height = 30;
                                    c1i = 30;
                                    c2i = 30;
                                }
                                else if (GenomesDisplayType[visualsind] == DisplayType.History)
                                {
                                    height = 210;
                                    c1i = 210;
                                    c2i = 210;
                                }
                            }
                            double fitness = 1.0;
                            // Size axis: (o5 - min) * cc5 + 0.5 spans 0.5 to 1.5, and -(f - 1.5) /
                            // 1.5 + 0.5 reverses it, so f = 0.5 gives about 1.17 and f = 1.5 gives
                            // 0.5. The smallest value draws the largest shape; without a fifth
                            // objective the factor is 1.
                            if (di[4] != -1 && gg._objectives.Count > di[4])
                            {
                                fitness = (o[4] - mino5) * cc5 + 0.5;
                                fitness = -(fitness - 1.5) / 1.5 + 0.5;
                            }
                            else
                            {
                                fitness = 1.0;
                            }

                            #region Z delta
                            // A new Random for each genome, used only for the small offsets below.
                            Random ran0 = new Random();
                            double cp1;
                            double cp2;
                            double cp3;

                            // X and Y both get an offset below ±0.0005 when the Y axis has no
                            // objective, and Z gets one when the Z axis has none; assigned axes
                            // are placed exactly.
                            if (di[1] == -1)
                            {
                                cp1 = (o[0] - mino1) * cc1 + (ran0.NextDouble() * 0.001 - 0.0005);
                            }
                            else
                            {
                                cp1 = (o[0] - mino1) * cc1;
                            }

                            if (di[1] == -1)
                            {
                                cp2 = (o[1] - mino2) * cc2 + (ran0.NextDouble() * 0.001 - 0.0005);
                            }
                            else
                            {
                                cp2 = (o[1] - mino2) * cc2;
                            }

                            if (di[2] == -1)
                            {
                                cp3 = (o[2] - mino3) * cc3 + (ran0.NextDouble() * 0.001 - 0.0005);
                            }
                            else
                            {
                                cp3 = (o[2] - mino3) * cc3;
                            }

                            #endregion
                            // p is the genome's place in the cube, for example (50, 20, 80).
                            Point3D p = new Point3D(cp1, cp2, cp3);
                            // displayPos is created once per genome and reused. It stores X, Y, Z,
                            // color height and size factor, which the arrows, the labels and the
                            // multi-axe HypE labels read later.
                            if (gg.displayPos == null)
                            {
                                gg.displayPos = new double[5];
                            }
                            gg.displayPos[0] = cp1; gg.displayPos[1] = cp2; gg.displayPos[2] = cp3;
                            gg.displayPos[3] = height; gg.displayPos[4] = fitness;

                            // Delaunay pools record the 3D point for the surface and its z = 0
                            // copy for the front line.
                            if (GenomesDisplayShowDelaunay[visualsind])
                            {
                                vert2d.Add(new Point3D(cp1, cp2, cp3));
                                vert.Add(new Point3D(cp1, cp2, 0));
                            }
                            #endregion
                            MeshBuilder pointMesh = new MeshBuilder();
                            MeshBuilder pointMesh2 = new MeshBuilder();
                            GeometryModel3D pointMeshGeom = new GeometryModel3D();
                            GeometryModel3D pointMeshGeom2 = new GeometryModel3D();

                            #region scaling solutionMesh if set
                            // Scales the Rhino mesh in place so its bounding box diagonal becomes
                            // scaleSolutionMeshes times the size factor: target 10, diagonal 40
                            // and factor 0.5 scale by 0.125. The factor is relative to the current
                            // diagonal, so repeated redraws with the same settings keep the same
                            // size. Rhino scales about the world origin, and the vertices are
                            // moved by p later.
                            if (gg.solutionMesh != null)
                            {
                                BoundingBox bb = gg.solutionMesh.GetBoundingBox(false);
                                Vector3d v1 = bb.Diagonal;
                                double m1 = v1.Length;
                                double m = ga.scaleSolutionMeshes / m1;
                                gg.solutionMesh.Scale(m * fitness);
                            }
                            #endregion

                            // Set when the genome is drawn as its mesh; it decides below whether
                            // the shape gets a transform around p.
                            bool solMeshDisplayed = false;
                            #region hide solution meshes overlapping already displayed ones
                            // Overlap hiding: a box of the mesh size times rp, centered on p, is
                            // compared with the bounds of meshes placed earlier in this pass, so
                            // pool and genome order decide which of two close meshes stays. The
                            // flag is reset to true first and set to false on any hit.
                            if (rpb && rp > 0 && ga.ShowSolutionsMeshes && gg.solutionMesh != null && gg.showSolutionMesh)
                            {
                                gg.showSolutionMeshByDistanceFactor = true;
                                BoundingBox meshBox = gg.solutionMesh.GetBoundingBox(true);
                                Point3d boxMin = meshBox.Corner(true, true, true);
                                Point3d boxMax = meshBox.Corner(false, false, false);
                                double sizeX = (boxMax.X - boxMin.X) * rp;
                                double sizeY = (boxMax.Y - boxMin.Y) * rp;
                                double sizeZ = (boxMax.Z - boxMin.Z) * rp;
                                // A 10-unit mesh with rp 0.5 gives a 5-unit test box from p - 2.5
                                // to p + 2.5 on each axis.
                                Point3D rectOrigin = new Point3D(p.X - sizeX / 2, p.Y - sizeY / 2, p.Z - sizeZ / 2);
                                Rect3D solutionRect = new Rect3D(rectOrigin, new Size3D(sizeX, sizeY, sizeZ));
                                foreach (Rect3D occupied in occPos)
                                {
                                    if (occupied.IntersectsWith(solutionRect))
                                    {
                                        gg.showSolutionMeshByDistanceFactor = false;
                                    }
                                }
                            }
                            #endregion

                            #region which Display Type
                            // Per pool type: Front and NonFront get color-axis colors, History a
                            // small pale box, and the three highlighted types a box or mesh plus a
                            // translucent sphere halo. Other types fall into default and add no
                            // geometry.
                            switch (GenomesDisplayType[visualsind])
                            {
                                case DisplayType.Front: // show clusters with a suitable color

                                    #region Add Rail for Reference-cp if user wants to
                                    // The front point is kept for the reference rectangles drawn
                                    // with the 2D front line.
                                    if (m_showReferenceRectangles)
                                    {
                                        points.Add(p);
                                    }
                                    #endregion

                                    SolidColorBrush newemperature2Color;
                                    // Without a color objective the color is a fixed dark red;
                                    // otherwise it comes from height, c1i and c2i.
                                    if (di[3] == -1)
                                    {
                                        newemperature2Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)150, (byte)30, (byte)30));
                                    }
                                    else
                                    {
                                        newemperature2Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)height, (byte)c1i, (byte)c2i));
                                    }
                                    // Opacity comes from FrontTransparency, so 0 hides front
                                    // shapes while they stay clickable.
                                    newemperature2Color.Opacity = this.FrontTransparency;


                                    // Visibility argument: -1 toggles each genome's mesh flag, 0
                                    // clears it, positive values set it, and -2 or any other
                                    // negative leaves it. The flag is stored on the genome, so
                                    // later redraws keep it.
                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    // Drawn as a mesh only when the genome wants it, meshes are
                                    // on, the overlap test kept it and a mesh exists; otherwise as
                                    // a box of scaleActual times the size factor.
                                    if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                    {
                                        Point3DCollection pts = new Point3DCollection();

                                        Int32Collection intcoll = new Int32Collection();

                                        MeshVertexList meshVertices = gg.solutionMesh.Vertices;
                                        // Corners A, B and C of each Rhino face become one WPF
                                        // triangle; the fourth corner of a quad face is not read.
                                        foreach (MeshFace Face in gg.solutionMesh.Faces)
                                        {
                                            intcoll.Add(Face.A);
                                            intcoll.Add(Face.B);
                                            intcoll.Add(Face.C);

                                        }
                                        // Vertices are moved by p, so the mesh sits around the
                                        // genome's point. Their order is kept, so the face indices
                                        // index the new positions directly.
                                        foreach (Point3f p3f in meshVertices)
                                        {
                                            Point3d p3d = (Point3d)p3f;
                                            pts.Add(new Point3D(p3d.X + p.X, p3d.Y + p.Y, p3d.Z + p.Z));
                                        }

                                        MeshGeometry3D meshGeometry = new MeshGeometry3D
                                        {
                                            Positions = pts,
                                            TriangleIndices = intcoll
                                        };
                                        // The same brush on the back faces makes the mesh visible
                                        // from inside and behind.
                                        pointMeshGeom=
                                            new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature2Color));
                                        pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature2Color);
                                        solMeshDisplayed = true;
                                        solutionPoses.Add(p);
                                        // The bounds of the placed mesh join occPos, so later
                                        // overlapping meshes are hidden while the overlap test is
                                        // on.
                                        occPos.Add(meshGeometry.Bounds);
                                    }
                                    else
                                    {
                                        // Box edge = size factor * scaleActual, for example 0.5 *
                                        // 2 = 1.
                                        pointMesh.AddBox(p,
                                            (fitness * ga.scaleActual),
                                            (fitness * ga.scaleActual),
                                            (fitness * ga.scaleActual));
                                        pointMeshGeom=
                                            new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature2Color));
                                    }
                                    break;

                                // Same as Front, except that the opacity comes from
                                // NonFrontTransparency.
                                case DisplayType.NonFront: // show non-front genomes
                                    #region Add Rail for Reference-cp if user wants to
                                    if (m_showReferenceRectangles)
                                    {
                                        points.Add(p);
                                    }
                                    
                                    #endregion

                                    SolidColorBrush newemperature3Color;
                                    if (di[3]==-1)
                                    {
                                        newemperature3Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)150, (byte)30, (byte)30));
                                    }
                                    else
                                    {
                                        newemperature3Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)height, (byte)c1i, (byte)c2i));
                                    }
                                    newemperature3Color.Opacity = this.NonFrontTransparency;


                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                    {
                                        Point3DCollection pts = new Point3DCollection();

                                        Int32Collection intcoll = new Int32Collection();

                                        MeshVertexList meshVertices = gg.solutionMesh.Vertices;
                                        foreach (MeshFace Face in gg.solutionMesh.Faces)
                                        {
                                            intcoll.Add(Face.A);
                                            intcoll.Add(Face.B);
                                            intcoll.Add(Face.C);

                                        }
                                        foreach (Point3f p3f in meshVertices)
                                        {
                                            Point3d p3d = (Point3d)p3f;
                                            pts.Add(new Point3D(p3d.X + p.X, p3d.Y + p.Y, p3d.Z + p.Z));
                                        }

                                        MeshGeometry3D meshGeometry = new MeshGeometry3D
                                        {
                                            Positions = pts,
                                            TriangleIndices = intcoll
                                        };

                                        pointMeshGeom=
                                            new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature3Color));
                                        pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature3Color);
                                        solMeshDisplayed = true;
                                        solutionPoses.Add(p);
                                        occPos.Add(meshGeometry.Bounds);
                                    }
                                    else
                                    {
                                        pointMesh.AddBox(p,
                                            (fitness * ga.scaleActual),
                                           (fitness * ga.scaleActual),
                                           (fitness * ga.scaleActual));
                                        pointMeshGeom=
                                            new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature3Color));

                                    }
                                    break;

                                case DisplayType.History: // show only some genomes - too many visual boxes slow the program down
                                    // Boxes beyond 300 on any axis are skipped. Without a box,
                                    // pointMeshGeom stays empty, but a visual is still added for
                                    // the genome below.
                                    double max = 300;
                                    if (ga.m_showHistorySolutions && p.X<=max && p.Y<=max && p.Z<=max 
                                        )
                                    {
                                        // History boxes are 80 % of the front box size and pale
                                        // yellow, with the pool's own opacity.
                                        pointMesh.AddBox(p,
                                            (fitness * ga.scaleActual * 0.8),
                                           (fitness * ga.scaleActual * 0.8),
                                           (fitness * ga.scaleActual * 0.8));
                                        SolidColorBrush newemperature4Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)200, (byte)200,(byte)100 ));
                                        newemperature4Color.Opacity = GenomesDisplayOpacity[visualsind];
                                        pointMeshGeom=
                                            new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature4Color));
                                    }
                                    break;

                                // Highlighted pool in blue with the pool's opacity, plus a halo
                                // sphere at 40 % of that opacity.
                                case DisplayType.PreferredObjective:

                                    SolidColorBrush newemperature5Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)1, (byte)1, (byte)255));
                                    newemperature5Color.Opacity = GenomesDisplayOpacity[visualsind];

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region checkIdentity
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check1 = true;
                                    // Scans the Front and NonFront pools, stopping before the last
                                    // pool in the list. A match by reference or by equal objective
                                    // values means the genome is already drawn there, so only its
                                    // halo is added.
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check1 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check1 = false;
                                                }
                                                if (!check1) { break; }
                                            }
                                        }
                                    }
                                    #endregion

                                    // Not drawn elsewhere: either the mesh with a sphere of radius
                                    // 0.55 * scaleSolutionMeshes, or a box of scaleActual with a
                                    // sphere of 1.4 * scaleActual. This box ignores the size
                                    // factor.
                                    if (check1)
                                    {
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            MeshVertexList meshVertices = gg.solutionMesh.Vertices;
                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);
                                            }
                                            foreach (Point3f p3f in meshVertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts.Add(new Point3D(p3d.X + p.X, p3d.Y + p.Y, p3d.Z + p.Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts,
                                                TriangleIndices = intcoll
                                            };

                                            pointMeshGeom=
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature5Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature5Color);
                                            pointMesh2.AddSphere(p, ga.scaleSolutionMeshes * 0.55, 20, 10);
                                            solMeshDisplayed = true;
                                            solutionPoses.Add(p);
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            pointMesh2.AddSphere(p, ga.scaleActual * 1.4, 20, 10);
                                            pointMesh.AddBox(p,
                                               ga.scaleActual, ga.scaleActual,
                                               ga.scaleActual);
                                            pointMeshGeom=
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature5Color));


                                        }
                                    }
                                    else
                                    {
                                        // Already drawn as Front or NonFront: only the halo, using
                                        // the larger radius. scaleSolutionMeshes 10 and
                                        // scaleActual 2 give 5.5.
                                        pointMesh2.AddSphere(p, Math.Max(ga.scaleSolutionMeshes*0.55,ga.scaleActual*1.4), 20, 10);
                                    }

                                    SolidColorBrush Halo5Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)1, (byte)1, (byte)255));
                                    // The halo takes 40 % of the pool opacity, so 0.5 gives 0.2.
                                    Halo5Emperature.Opacity = GenomesDisplayOpacity[visualsind] * 0.4;
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo5Emperature));


                                    break;
                                    
                                // Magenta version of the preferred case. Its mesh test leaves out
                                // the overlap flag, so the overlap test does not hide these
                                // meshes.
                                case DisplayType.PreferredGenetic: 
                                    SolidColorBrush newemperature6Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)200, (byte)1, (byte)200));
                                    newemperature6Color.Opacity = GenomesDisplayOpacity[visualsind];

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region check identity (Front/nonfrontdisplayed?)
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check2 = true;
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check2 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check2 = false;
                                                }
                                                if (!check2) { break; }
                                            }
                                        }
                                    }
                                    #endregion


                                    if (check2)
                                    {
                                        // The mesh condition has no
                                        // showSolutionMeshByDistanceFactor term, unlike the Front,
                                        // NonFront and PreferredObjective cases.
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            MeshVertexList meshVertices = gg.solutionMesh.Vertices;
                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);
                                            }
                                            foreach (Point3f p3f in meshVertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts.Add(new Point3D(p3d.X + p.X, p3d.Y + p.Y, p3d.Z + p.Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts,
                                                TriangleIndices = intcoll
                                            };

                                            pointMeshGeom=
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature6Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature6Color);
                                            pointMesh2.AddSphere(p, ga.scaleSolutionMeshes * 0.55, 20, 10);
                                            solMeshDisplayed = true;
                                            solutionPoses.Add(p);
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            pointMesh2.AddSphere(p, ga.scaleActual * 1.4, 20, 10);
                                            pointMesh.AddBox(p,
                                               ga.scaleActual, ga.scaleActual,
                                               ga.scaleActual);
                                            pointMeshGeom=
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature6Color));
                                        }
                                    }
                                    else
                                    {
                                        pointMesh2.AddSphere(p, Math.Max(ga.scaleSolutionMeshes * 0.55, ga.scaleActual * 1.4), 20, 10);
                                    }
                                    
                                    SolidColorBrush Halo6Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)200, (byte)1, (byte)200));
                                    Halo6Emperature.Opacity = GenomesDisplayOpacity[visualsind]*0.4;
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo6Emperature));
                                    break;
                                // Yellow version with the same duplicate check and halo; like
                                // PreferredGenetic, its mesh test leaves out the overlap flag.
                                case DisplayType.Marked: // show marked genomes in yellow

                                    SolidColorBrush newemperature7Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)250, (byte)250, (byte)1));
                                    newemperature7Color.Opacity = GenomesDisplayOpacity[visualsind];


                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region check identity (Front/nonfrontdisplayed?)
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check3 = true;
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check3 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check3 = false;
                                                }
                                                if (!check3) { break; }
                                            }
                                        }
                                    }
                                    #endregion


                                    if (check3)
                                    {
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            MeshVertexList meshVertices = gg.solutionMesh.Vertices;
                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);
                                            }
                                            foreach (Point3f p3f in meshVertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts.Add(new Point3D(p3d.X + p.X, p3d.Y + p.Y, p3d.Z + p.Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts,
                                                TriangleIndices = intcoll
                                            };

                                            pointMeshGeom=
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature7Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature7Color);
                                            pointMesh2.AddSphere(p, ga.scaleSolutionMeshes * 0.55, 20, 10);
                                            solMeshDisplayed = true;
                                            solutionPoses.Add(p);
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            pointMesh2.AddSphere(p, ga.scaleActual * 1.4, 20, 10);
                                            pointMesh.AddBox(p,
                                               ga.scaleActual, ga.scaleActual,
                                               ga.scaleActual);
                                            pointMeshGeom=
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature7Color));
                                        }
                                    }
                                    else
                                    {
                                        pointMesh2.AddSphere(p, Math.Max(ga.scaleSolutionMeshes * 0.55, ga.scaleActual * 1.4), 20, 10);
                                    }


                                    SolidColorBrush Halo7Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)250, (byte)250, (byte)1));
                                    Halo7Emperature.Opacity = GenomesDisplayOpacity[visualsind] * 0.4;
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo7Emperature));
                                    break;
                                default:
                                    break;
                            }
                            #endregion

                            // One hit-testable visual per genome, even when its geometry is empty.
                            ModelUIElement3D p2 = new ModelUIElement3D();
                            p2.Model = pointMeshGeom;
                            // For boxes, a scale of 1 centered on p leaves the box unchanged but
                            // gives it a transform group around its own point; mesh shapes get no
                            // transform.
                            if (!solMeshDisplayed)
                            { // make center of rotation equal to geometry-center
                                Transform3DGroup transformGroupTrafics = new Transform3DGroup();
                                ScaleTransform3D translateTransformUpdateableRot15Traffic = new ScaleTransform3D(new Vector3D(1, 1, 1), p);
                                transformGroupTrafics.Children.Add(translateTransformUpdateableRot15Traffic);
                                p2.Transform = transformGroupTrafics;
                            }

                            // Handed to the owner with its genome, then added to the container and
                            // to GenomesForShapes, so a click on p2 can be traced back to gg.
                            owner.AddSolutionToViewport(p2,gg);


                            container.Children.Add(p2);
                            owner.GenomesForShapes.Add(p2, gg);




                            // The halo visual is not hit-testable, so clicks pass through it to
                            // the solution shape inside.
                            ModelUIElement3D p3 = new ModelUIElement3D();
                            p3.Model = pointMeshGeom2;
                            p3.IsHitTestVisible = false;

                            container.Children.Add(p3);
                            // Rank label 4 units beyond the stored position on each axis, with a
                            // tiny depth offset.
                            if (m_showFrontRank)
                            {
                                containerAncestorsText.Children.Add(new BillboardTextVisual3D()
                                {
                                    Text = gg.rank.ToString(),
                                    Position = new Point3D(gg.displayPos[0] + 4, gg.displayPos[1] + 4, gg.displayPos[2] + 4),
                                    DepthOffset = 0.0001
                                });
                            }

                            // HypE value label rounded to 2 decimals. History pools show it only
                            // while history solutions are shown, and each pool must allow it.
                            if (ga.m_showHypEFitness)
                            {
                                if (GenomesDisplayType[visualsind] != DisplayType.History || ga.m_showHistorySolutions)
                                {
                                    if (GenomesDisplayShowHypEFitness[visualsind])
                                    {
                                        containerAncestorsText.Children.Add(
                                            new BillboardTextVisual3D()
                                            {
                                                Text = (Math.Round((decimal)gg.HypeFitness, 2)).ToString(),
                                                Position = new Point3D(gg.displayPos[0] + 4, gg.displayPos[1] + 4, gg.displayPos[2] + 4),
                                                DepthOffset = 0.1
                                            });
                                    }
                                }
                            }

                            #region arrows
                            // True when arrows are drawn for this genome: either it is in
                            // owner.currentArrowGenome with ShowArrows on, or all arrows are on.
                            bool rishedderp = false;

                            if (this.owner.currentArrowGenome != null && this.owner.currentArrowGenome.Contains(gg) && ShowArrows)
                            {
                                rishedderp = true;
                            }

                            if (ga.m_showAllArrows)
                            {
                                rishedderp =true;
                            }

                            if (rishedderp)
                            {
                                MeshBuilder arrowMesh = new MeshBuilder();
                                double diam = 0.2;
                                double arrowHeight = 5;
                                // Both parent lists must exist and be non-empty. They are indexed
                                // like the objectives and mapped with the same minimum and scale
                                // factors as the child.
                                if (gg.parentGenome1 != null && gg.parentGenome2 != null)
                                {
                                    if (gg.parentGenome1.Count != 0 && gg.parentGenome2.Count != 0)
                                    {
                                        // With a Z objective the parent is placed in 3D; otherwise
                                        // at z = 0.
                                        if (di[2] != -1 && gg._objectives.Count > di[2])
                                        {
                                            Point3D p2pos = new Point3D((gg.parentGenome1[di[0]] - mino1) * cc1, (gg.parentGenome1[di[1]] - mino2) * cc2, (gg.parentGenome1[di[2]] - mino3) * cc3);
                                            Vector3D dir1 = new Vector3D(gg.displayPos[0] - p2pos.X, gg.displayPos[1] - p2pos.Y, gg.displayPos[2] - p2pos.Z);
                                            double l1 = dir1.Length;
                                            // The start moves toward the child by min(1.5, length
                                            // / 4), the end stops 1.5 short of the child, and the
                                            // head length is min(5, length / 5). A length of 20
                                            // gives +1.5 at the start, -1.5 at the end and a head
                                            // of 4.
                                            dir1.Normalize();

                                            Point3D p2end = new Point3D(gg.displayPos[0], gg.displayPos[1], gg.displayPos[2]);
                                            p2pos = p2pos + dir1 * Math.Min(1.5, l1 / 4);
                                            p2end = p2end - dir1 * 1.5;
                                            arrowHeight = Math.Min(arrowHeight, l1 / 5);
                                            arrowMesh.AddArrow(p2pos, p2end, diam, arrowHeight);
                                        }
                                        else
                                        {
                                            Point3D p2pos = new Point3D((gg.parentGenome1[di[0]] - mino1) * cc1, (gg.parentGenome1[di[1]] - mino2) * cc2, 0);
                                            Vector3D dir1 = new Vector3D(gg.displayPos[0] - p2pos.X, gg.displayPos[1] - p2pos.Y, gg.displayPos[2] - p2pos.Z);
                                            double l1 = dir1.Length;
                                            dir1.Normalize();

                                            Point3D p2end = new Point3D(gg.displayPos[0], gg.displayPos[1], gg.displayPos[2]);
                                            p2pos = p2pos + dir1 * Math.Min(1.5, l1 / 4);
                                            p2end = p2end - dir1 * 1.5;
                                            arrowHeight = Math.Min(arrowHeight, l1 / 5);
                                            arrowMesh.AddArrow(p2pos, p2end, diam, arrowHeight);
                                        }
                                        if (gg.parentGenome2 != null)
                                        {
                                            if (di[2] != -1 && gg._objectives.Count > di[2])
                                            {
                                                Point3D p2pos = new Point3D((gg.parentGenome2[di[0]] - mino1) * cc1, (gg.parentGenome2[di[1]] - mino2) * cc2, (gg.parentGenome2[di[2]] - mino3) * cc3);
                                                Vector3D dir1 = new Vector3D(gg.displayPos[0] - p2pos.X, gg.displayPos[1] - p2pos.Y, gg.displayPos[2] - p2pos.Z);
                                                double l1 = dir1.Length;
                                                dir1.Normalize();

                                                Point3D p2end = new Point3D(gg.displayPos[0], gg.displayPos[1], gg.displayPos[2]);
                                                p2pos = p2pos + dir1 * Math.Min(1.5, l1 / 4);
                                                p2end = p2end - dir1 * 1.5;
                                                arrowHeight = Math.Min(arrowHeight, l1 / 5);
                                                arrowMesh.AddArrow(p2pos, p2end, diam, arrowHeight);
                                            }
                                            else
                                            {
                                                Point3D p2pos = new Point3D((gg.parentGenome2[di[0]] - mino1) * cc1, (gg.parentGenome2[di[1]] - mino2) * cc2, 0);
                                                Vector3D dir1 = new Vector3D(gg.displayPos[0] - p2pos.X, gg.displayPos[1] - p2pos.Y, gg.displayPos[2] - p2pos.Z);
                                                double l1 = dir1.Length;
                                                dir1.Normalize();

                                                Point3D p2end = new Point3D(gg.displayPos[0], gg.displayPos[1], gg.displayPos[2]);
                                                p2pos = p2pos + dir1 * Math.Min(1.5, l1 / 4);
                                                p2end = p2end - dir1 * 1.5;
                                                arrowHeight = Math.Min(arrowHeight, l1 / 5);
                                                arrowMesh.AddArrow(p2pos, p2end, diam, arrowHeight);
                                            }
                                        }
                                        // Both parent arrows share one mesh and one yellow visual.
                                        ModelUIElement3D ArrowVisual = new ModelUIElement3D();
                                        ArrowVisual.Model = new GeometryModel3D(arrowMesh.ToMesh(false), HelixToolkit.Wpf.Materials.Yellow);
                                        containerAncestors.Children.Add(ArrowVisual);
                                    }
                                }
                            }
                            #endregion
                        }
                    }

                    #region Delaunay Wireframe
                    // Unit axes used for the 45-degree rotations of the front line and the
                    // Delaunay input.
                    Vector3D unitX = new Vector3D(1, 0, 0);
                    Vector3D unitY = new Vector3D(0, 1, 0);
                    Vector3D unitZ = new Vector3D(0, 0, 1);

                    // 2D front line: needs the pool flag, more than two points and
                    // Show2DFrontLine.
                    if (GenomesDisplayShowDelaunay[visualsind] && vert2d.Count() > 2 && this.ga.m_show2DFrontLine)
                    { // front line, to give the viewer a clue how the non dominated front looks like

                        // copy Points, each rotated 45deg around Z axis, to allow easier computation
                        RotateTransform3D rot = new RotateTransform3D();
                        // Turning the points 45 degrees about Z makes the new X equal to (x - y) /
                        // √2, so sorting by it orders points from high Y and low X to low Y and
                        // high X. (10, 90), (50, 50) and (90, 10) give -80, 0 and 80 before the √2
                        // and keep that order.
                        rot.Rotation = new AxisAngleRotation3D(unitZ, 45);
                        List<Point3D> rotPoints = new List<Point3D>();
                        for (int i = 0; i < vert.Count; i++)
                        {
                            // vert itself is overwritten with the rotated points and is not read
                            // again afterwards.
                            vert[i] = rot.Transform(vert[i]);
                            rotPoints.Add(vert[i]);
                        }
                        // X-sort this Points

                        SortByX(ref rotPoints);

                        // Rotate back these points

                        rot = new RotateTransform3D();
                        // Turning back by -45 degrees restores the original coordinates, now in
                        // sorted order.
                        rot.Rotation = new AxisAngleRotation3D(unitZ, -45);
                        List<Point3D> rotPointsBack = new List<Point3D>();
                        foreach (Point3D v in rotPoints)
                        {
                            Point3D p = rot.Transform(v);
                            rotPointsBack.Add(p);
                        }

                        List<LinesVisual3D> collOfTriangleWires = new List<LinesVisual3D>();

                        LinesVisual3D lines = new LinesVisual3D
                        {
                            Color = System.Windows.Media.Colors.LightSlateGray
                        };

                        // Write all line segments
                        for (int ind1 = 0; ind1 < rotPointsBack.Count; ind1++)
                        {
                            // Interior points are added twice so each consecutive pair forms one
                            // segment: points a, b, c give a, b, b, c, which draws a-b and b-c.
                            if (ind1 != 0 && ind1 != rotPointsBack.Count - 1)
                            {
                                lines.Points.Add(rotPointsBack[ind1]);
                            }
                            lines.Points.Add(rotPointsBack[ind1]);
                        }



                        // bound1 and bound2 map ga.bound with the X and Y scales, and each stored
                        // point gets four edges on z = 0 toward that corner. A bound of 100 with
                        // range 0 to 100 puts the corner at (100, 100, 0).
                        if (m_showReferenceRectangles)
                        {
                            for (int ix = 0; ix < points.Count; ix++)
                            {
                                double bound1 = (ga.bound - mino1) * cc1;
                                double bound2 = (ga.bound - mino2) * cc2;
                                lines.Points.Add(new Point3D(bound1, bound2, 0));
                                lines.Points.Add(new Point3D(bound1, points[ix].Y, 0));
                                lines.Points.Add(new Point3D(bound1, points[ix].Y, 0));
                                lines.Points.Add(new Point3D(points[ix].X, points[ix].Y, 0));
                                lines.Points.Add(new Point3D(points[ix].X, points[ix].Y, 0));
                                lines.Points.Add(new Point3D(points[ix].X, bound2, 0));
                                lines.Points.Add(new Point3D(points[ix].X, bound2, 0));
                                lines.Points.Add(new Point3D(bound1, bound2, 0));
                            }
                        }

                        collOfTriangleWires.Add(lines);
                        foreach (LinesVisual3D line in collOfTriangleWires)
                        {
                            this.owner.view1.Children.Add(line);

                        }
                        // Tracked so ClearScreen can remove it.
                        currentDelaunayWireFrameModel.Add(collOfTriangleWires);

                    }
                    #endregion
                    #region CalculateDelaunay if checked
                    // The Delaunay surface needs the pool flag, more than two points and
                    // ShowDelaunayFrontMesh.
                    if (GenomesDisplayShowDelaunay[visualsind] && vert2d.Count() > 2 && ga.m_showDelaunayFrontMesh)
                    { // delaunay, to give the viewer a clue how the non dominated front looks like
                        // points2 keeps the unrotated positions, which become the surface
                        // vertices.
                        Point3DCollection points2 = new Point3DCollection();

                        foreach (Point3D pp in vert2d)
                        {
                            points2.Add(pp);
                        }

                        // copy Points, each rotated 45deg around the X-Y diagonal, to allow easier computation
                        RotateTransform3D rot = new RotateTransform3D();
                        // Points are turned 45 degrees about the axis (1, -1, 0), and only their
                        // new X and Y go to the triangulator, so the triangulation works on that
                        // tilted projection rather than the top view.
                        rot.Rotation = new AxisAngleRotation3D(unitX - unitY, 45);
                        List<Point3D> rotPoints = new List<Point3D>();
                        foreach (Point3D pp in vert2d)
                        {
                            rotPoints.Add(rot.Transform(pp));
                        }

                        Triangulator triangulator = new Triangulator();

                        List<Vertex> vertices = new List<Vertex>();
                        // iterate through all the points - convert them all into Vertex-points
                        foreach (Point3D pp in rotPoints)
                        {
                            // Vertices are added in vert2d order, so the triangle indices a, b and
                            // c index vert2d and points2 directly.
                            vertices.Add(new Vertex((float)pp.X, (float)pp.Y));
                        }

                        // A failure anywhere in triangulation or surface building skips the rest
                        // of this pool's surface without stopping the redraw.
                        try
                        {
                            List<Triad> Triangles = triangulator.Triangulation(vertices, true);
                            Int32Collection intcoll = new Int32Collection();
                            List<LinesVisual3D> collOfTriangleWires = new List<LinesVisual3D>();
                            foreach (Triad t in Triangles)
                            {
                                // Each triangle becomes its own wire visual with three segments,
                                // plus three indices for the surface mesh.
                                LinesVisual3D lines = new LinesVisual3D
                                {
                                    Color = System.Windows.Media.Colors.LightSlateGray
                                };

                                lines.Points.Add(vert2d[(int)t.a]);
                                lines.Points.Add(vert2d[(int)t.b]);
                                lines.Points.Add(vert2d[(int)t.b]);
                                lines.Points.Add(vert2d[(int)t.c]);
                                lines.Points.Add(vert2d[(int)t.c]);
                                lines.Points.Add(vert2d[(int)t.a]);
                                collOfTriangleWires.Add(lines);
                                intcoll.Add((int)t.a);
                                intcoll.Add((int)t.b);
                                intcoll.Add((int)t.c);
                            }
                            foreach (LinesVisual3D line in collOfTriangleWires)
                            {
                                this.owner.view1.Children.Add(line);
                            }
                            MeshGeometry3D triangleMesh = new MeshGeometry3D
                            {
                                Positions = points2,
                                TriangleIndices = intcoll
                            };
                            // Optional smoothing: LoopSubdivision with the Warren scheme
                            // subdivides the surface MeshSmoothingLevel times. If it throws, the
                            // unsmoothed mesh is kept.
                            if (this.m_meshSmoothingLevel > 0)
                            {
                                try
                                {
                                    var mesher2 = new LoopSubdivision(triangleMesh)
                                    {
                                        Scheme = SubdivisionScheme.Warren
                                    };
                                    mesher2.Subdivide(m_meshSmoothingLevel);
                                    triangleMesh = mesher2.ToMesh3D().ToMeshGeometry3D();
                                }
                                catch { }
                            }
                            // Darker grey (140) while currentDelaunayModel is empty, lighter grey
                            // (200) otherwise; both at 25 % opacity on both faces.
                            if (currentDelaunayModel.Count() == 0)
                            {
                                DiffuseMaterial endcolor = new DiffuseMaterial(
                                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(140, 140, 140)));
                                endcolor.Brush.Opacity = 0.25;
                                MaterialGroup mg = new MaterialGroup()
                                {
                                    Children = new MaterialCollection()
                                    {
                                        endcolor
                                    }
                                };
                                GeometryModel3D TriangleGeometry = new GeometryModel3D()
                                {
                                    Geometry = triangleMesh,
                                    Material = mg,
                                    BackMaterial = mg
                                };
                                ModelVisual3D trimesh = new ModelVisual3D()
                                {
                                    Content = TriangleGeometry
                                };
                                this.owner.view1.Children.Add(trimesh);
                            }
                            else
                            {
                                DiffuseMaterial endcolor = new DiffuseMaterial(
                                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 200, 200)));
                                endcolor.Brush.Opacity = 0.25;
                                MaterialGroup mg = new MaterialGroup()
                                {
                                    Children = new MaterialCollection()
                                    {
                                        endcolor
                                    }
                                };
                                GeometryModel3D TriangleGeometry = new GeometryModel3D()
                                {
                                    Geometry = triangleMesh,
                                    Material = mg,
                                    BackMaterial = mg
                                };
                                ModelVisual3D trimesh = new ModelVisual3D()
                                {
                                    Content = TriangleGeometry
                                };
                                this.owner.view1.Children.Add(trimesh);
                            }
                        }
                        catch { }
                    }
                    #endregion
                }
                // Containers join view1 after all pools, so solution shapes come after the
                // Delaunay visuals among its children.
                owner.view1.Children.Add(container);

                owner.view1.Children.Add(containerAncestors);
                // Stored so ClearScreen can remove the arrows and labels without a full redraw.
                currentAncestorArrowContainer = containerAncestors;
                containerAncestorsText.FontSize = 15;
                owner.view1.Children.Add(containerAncestorsText);
                currentBillboardContainer2 = containerAncestorsText;

                // Captured after all visuals are added, at twice the control's pixel size.
                if (ga.CaptureViewportToFileOnUpdate)
                {
                    takeHiResScreenShot(2.0);
                }
                #endregion
                #endregion
            }
            else
            { // multi-axe view
                // Span in Y that each objective range maps onto, as in the scatter view.
                double maxScreenSpacePer10Mil = 100.0;
               
                double tubeLineWidth = ga.MultiAxeViewLineWidth;
                double tubeColWidth = ga.MultiAxeViewColWidth;
                // Highlight tubes are twice the base line width.
                double TubeLineWidthFactorSolutions = 2.0;
                // Read through the property, which returns ga.MultiAxeViewPipeRes.
                int MultiAxeViewPipeRes = this.MultiAxeViewPipeRes;



                // A full clear plus a new light, as in the scatter view.
                owner.view1.Children.Clear();

                SunLight s = new SunLight();
                owner.view1.Children.Add(s);

                #region Coordinate System
                // one axis per objective
                if (this.showCoordinateSystem == true)
                {
                    // One arrow per output at x = i * column width, running from y = 0 to 110;
                    // width 30 with three outputs gives arrows at x = 0, 30 and 60.
                    for (int i = 0; i < ga.Outputs.Count; i++)
                    {
                        HelixToolkit.Wpf.ArrowVisual3D a3d = new HelixToolkit.Wpf.ArrowVisual3D();
                        a3d.Point1 = new Point3D((double)i * tubeColWidth, 0, 0);
                        a3d.Point2 = new Point3D((double)i * tubeColWidth, 110, 0);
                        a3d.Diameter = 0.8;

                        DiffuseMaterial sDef = new DiffuseMaterial(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 128, 128)) { Opacity = 0.5 });
                        a3d.Material = sDef;
                        owner.view1.Children.Add(a3d);
                    }
                }
                #endregion
                #region compute min and max
                // don't do anything if there is no data available
                if (GenomesToDisplay == null) { return; }
                // These returns come after the light and axes, so an empty pool list still shows
                // bare axes.
                if (GenomesToDisplay.Count == 0) { return; }
                if (GenomesToDisplay[0] == null) { return; }
                if (GenomesToDisplay[0].Count == 0) { return; }
                if (GenomesToDisplay[0][0]._objectives == null) { return; }

                // Both lists grow as needed, one entry per output, when the first scanned genome
                // reaches that output.
                List<double> min = new List<double>();
                List<double> max = new List<double>();

                for (int visualsind = 0; visualsind < GenomesToDisplay.Count(); visualsind++)
                // only go through the displayed genomes
                {
                    if (GenomesDisplayShowAtAll[visualsind] && GenomesDisplayRescale[visualsind])
                    { // compute for each cluster individually
                        for (int i = 0; i < GenomesToDisplay[visualsind].Count(); i++)
                        {
                            Genome gg = GenomesToDisplay[visualsind][i];
                            if (gg._objectives.Count == 0 || gg.m_genes.Count == 0)
                            {
                                break;
                            }
                            for (int jj = 0; jj < ga.Outputs.Count; jj++)
                            {
                                if (min.Count <= jj) { min.Add(double.MaxValue); }
                                if (max.Count <= jj) { max.Add(double.MinValue); }
                                // Same capping as in the scatter view: maxVal limits the maximum
                                // when CheckMax is set, and the minimum stays raw. Output jj reads
                                // the genome's objective at index jj.
                                double c = ga.Outputs[jj].CheckMax ? Math.Min(((double)(gg._objectives[jj].value)), ga.Outputs[jj].maxVal) : ((double)(gg._objectives[jj].value));
                                max[jj] = Math.Max(c, max[jj]);
                                min[jj] = Math.Min(min[jj], ((double)gg._objectives[jj].value));
                            }
                        }
                    }
                }
                for (int jj = 0; jj < ga.Outputs.Count; jj++)
                {
                    // Outputs with no data fall back to the range 0 to 100.
                    if (min[jj] == double.MaxValue) { min[jj] = 0; }
                    if (max[jj] == double.MinValue) { max[jj] = 100; }
                }

                List<double> cc = new List<double>();
                for (int jj = 0; jj < ga.Outputs.Count; jj++)
                {
                    
                    // Zero range: scale from 0 with 100 / max, so all values 4 give 25 and sit at
                    // y = 100.
                    if (max[jj] == min[jj])
                    {
                        cc.Add(maxScreenSpacePer10Mil / max[jj]);
                        min[jj] = 0;
                    }
                    else
                    {
                        // A range of 2 to 6 gives 25, so a value of 4 sits at y = 50.
                        cc.Add(maxScreenSpacePer10Mil / (max[jj] - min[jj])); 
                    }
                }
                #endregion

                #region add Axe texts
                // add the texts for the axes
                double textScaling = 5;
                double textOffsetFromAxis = 5;
                List<BillboardTextItem> BTI = new List<BillboardTextItem>();
                List<SpatialTextItem> STI = new List<SpatialTextItem>();
                if (this.showCoordinateSystem == true)
                {
                    for (int jj = 0; jj < ga.Outputs.Count; jj++)
                    {
                        // Maximum label near the top at y = 105, and minimum label with the output
                        // name at y = -5 below each axis, both rounded to 4 decimals.
                        AddAxeTextItem(Math.Round(max[jj],4) + " ", ((double)jj) * tubeColWidth, 110 - textOffsetFromAxis, textScaling,
                            0, -1, 0, -1, 0, 0, BTI, STI);

                        AddAxeTextItem(ga.Outputs[jj].givenName!=""? (ga.Outputs[jj].givenName +": "+(Math.Round(min[jj],4)) +" ") : (""+(Math.Round(min[jj],4)) +" "), ((double)jj) * tubeColWidth, -textScaling, 0,
                            0, -1, 0, -1, 0, 0, BTI, STI);

                    }
                }
                #endregion

                #region Add Texts
                // Add the texts, because one text holder can contain many texts, the geometry creation is 
                // as efficient as possbile
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();


                // One group visual holds all axis labels; it is kept in the same fields as the
                // scatter view uses, for ClearScreen.
                TextGroupVisual3D tVis = new TextGroupVisual3D();
                tVis.Items = STI;
                BillboardTextGroupVisual3D bVis = new BillboardTextGroupVisual3D();
                bVis.Items = BTI;
                tVis.Height = textScaling;
                tVis.FontSize = 32;
                tVis.IsDoubleSided = true;
                bVis.FontSize = 14;
                this.owner.view1.Children.Add(tVis);
                this.owner.view1.Children.Add(bVis);
                currentBillboardContainer = bVis;
                currentTextGroupContainer = tVis;



                #endregion
                #region Iterate over all genomes for rendering/creation as ModelUIElement3D
                // container holds tubes, meshes and halos, and containerAncestorsText the rank and
                // HypE labels.
                ContainerUIElement3D container = new ContainerUIElement3D();
                BillboardTextGroupVisual3D containerAncestorsText = new BillboardTextGroupVisual3D();
                List<System.Windows.Media.Media3D.Rect3D> occPos = new List<Rect3D>();



                #region First run for length of sliders, to create a scaling system
                // First pass, only with stacking on: sums each genome's normalized objectives
                // raised to MultiAxeViewScalePower, in the same pool order as the drawing pass, so
                // a genome's place among the sorted sums becomes its stacking rank.
                double maxspace = 0.0;
                double minspace = double.MaxValue;
                List<double> minsPerMaxParetoValue = new List<double>();
                int totcount = 0;
                if (MultiAxeViewScaling==true)
                {


                    for (int vis = 0; vis < GenomesToDisplay.Count(); vis++)
                    {
                        if (GenomesDisplayShowAtAll[vis] && GenomesToDisplay[vis].Count > 0)
                        {
                            foreach (Genome g in GenomesToDisplay[vis])
                            {

                                // get normalized positions of all axes
                                double thick = 0.0;
                                // Each term is (value - min) * cc / 100, a 0 to 1 position on its
                                // axis. Halfway and top with power 2 add 0.25 + 1 = 1.25.
                                for (int axi = 0; axi < g._objectives.Count; axi++)
                                {
                                    thick += Math.Pow(((double)(g._objectives[axi].value - min[axi])) * ((double)cc[axi]) / 100,
                                        ga.MultiAxeViewScalePower);
                                }
                                minsPerMaxParetoValue.Add(thick);
                                maxspace = Math.Max(thick, maxspace);
                                minspace = Math.Min(thick, minspace);
                                // totcount counts the genomes summed, which sets the height of the
                                // stack.
                                totcount++;
                            }
                        }
                    }
                }
                // mppvi starts as 0, 1, 2, ... and is sorted by the sums, so it lists genome
                // counters from smallest to largest sum, and IndexOf on it gives a genome's rank.
                // Sums 0.8, 0.2 and 0.5 give 1, 2, 0, so genome 0 gets rank 2.
                double[] mppvi = new double[minsPerMaxParetoValue.Count];
                for (int mppvii = 0; mppvii < minsPerMaxParetoValue.Count; mppvii++)
                {
                    mppvi[mppvii] = mppvii;
                }
                SortList(minsPerMaxParetoValue.ToArray(), ref mppvi);
                // A list, so IndexOf can look up the rank by genome counter.
                List<double> minsPerMaxParetoValuei = (mppvi.ToList<double>());

                // Keeps the sign of MultiAxeViewScaleHeight with a size of at least 0.00001; 0
                // becomes -0.00001. 2 stays 2, and -0.000001 becomes -0.00001.
                double cslope = ((double)MultiAxeViewScaleHeight >0) ? Math.Max(((double)MultiAxeViewScaleHeight), 0.00001) : Math.Min(((double)MultiAxeViewScaleHeight), -0.00001);
                // Rounded so Math.Pow stays real when cslope, and with it the base, is negative.
                // Math.Round rounds halves to even, so 2.5 gives 2.
                double thicknessPower = (double)MultiAxeViewThicknessScalingPower; thicknessPower = Math.Round(thicknessPower);
                // headDist and baseline are both (cslope * totcount)^power, the term for a tube at
                // rank 0; dividing by it normalizes the width factor.
                double headDist = Math.Pow(cslope * (double)totcount, (double)thicknessPower);
                double baseline = headDist;
                double lineWidthMax = MultiAxeViewLineWidth;
                // Width range from the thinnest tube to the thickest.
                double lineWidthRange = MultiAxeViewLineWidth - MultiAxeViewLineWidthMin;
                #endregion



                // actual iteration for all genomes:
                int i2i = 0;
                // i2i counts drawn genomes across all pools in the same order as the first pass,
                // matching the counters in mppvi. sizeIndDummyForVolatileScaling restarts at 0 for
                // each pool.
                for (int visualsind = 0; visualsind < GenomesToDisplay.Count(); visualsind++)
                {
                    if (GenomesDisplayShowAtAll[visualsind] && GenomesToDisplay[visualsind].Count > 0)
                    {
                        // iterate over all genomes
                        int sizeIndDummyForVolatileScaling = 0;
                        foreach (Genome gg in GenomesToDisplay[visualsind])
                        {
                            if (gg._objectives.Count == 0 || gg.m_genes.Count == 0)
                            {
                                break;
                            }
                            // Rebuilt on each redraw with the same points as the tube, leaving a
                            // copy of the genome's polyline on the genome.
                            gg.MultiAxeTubePts = new List<Point3D>();
                            // Rank of this genome's sum; -1 when stacking is off and the first
                            // pass was skipped, and not used in that case.
                            int tubeHeighti = minsPerMaxParetoValuei.IndexOf((double)i2i);
                            #region PopulateObjectiveValues and calculate Positions
                            List<Point3D> pts = new List<Point3D>();
                            for (int jj=0; jj<ga.Outputs.Count;jj++)
                            {
                                // One point per output: x from the column, y from the scaled
                                // value, and z = cslope * rank with stacking on, else cslope *
                                // position in the pool. cslope 0.5 with rank 4 gives z = 2.
                                if (MultiAxeViewScaling == true)
                                {
                                    pts.Add(new Point3D(
                                        ((double)jj) * tubeColWidth,
                                    ((double)(gg._objectives[jj].value - min[jj])) * ((double)cc[jj]),
                                    cslope*tubeHeighti
                                    ));
                                    gg.MultiAxeTubePts.Add(new Point3D(
                                        ((double)jj) * tubeColWidth,
                                    ((double)(gg._objectives[jj].value - min[jj])) * ((double)cc[jj]),
                                    cslope * tubeHeighti
                                    ));
                                }
                                else
                                {
                                    pts.Add(new Point3D(
                                        ((double)jj) * tubeColWidth,
                                    ((double)(gg._objectives[jj].value - min[jj])) * ((double)cc[jj]),
                                    cslope * sizeIndDummyForVolatileScaling
                                    ));
                                    gg.MultiAxeTubePts.Add(new Point3D(
                                        ((double)jj) * tubeColWidth,
                                    ((double)(gg._objectives[jj].value - min[jj])) * ((double)cc[jj]),
                                    cslope * sizeIndDummyForVolatileScaling
                                    ));
                                }
                            }
                            #endregion
                            MeshBuilder pointMesh = new MeshBuilder();
                            MeshBuilder pointMesh2 = new MeshBuilder();
                            GeometryModel3D pointMeshGeom = new GeometryModel3D();
                            GeometryModel3D pointMeshGeom2 = new GeometryModel3D();

                            #region scaling
                            // The mesh diagonal is scaled to scaleSolutionMeshes without the size
                            // factor used in the scatter view.
                            if (gg.solutionMesh != null) {
                                BoundingBox bb = gg.solutionMesh.GetBoundingBox(false);
                                Vector3d v1 = bb.Diagonal;
                                double m1 = v1.Length;
                                double m = ga.scaleSolutionMeshes / m1;
                                gg.solutionMesh.Scale(m);
                            }
                            #endregion

                            bool solMeshDisplayed = false;
                            
                            #region WhichType 
                            switch (GenomesDisplayType[visualsind])
                            {
                                case DisplayType.Front:
                                    
                                    #region prep colors
                                    // Front tubes are near black, with FrontTransparency as
                                    // opacity.
                                    SolidColorBrush newemperatureColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30,  30, 30));
                                    newemperatureColor.Opacity = this.FrontTransparency;
                                    #endregion

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                    {
                                        Point3DCollection pts2 = new Point3DCollection();

                                        Int32Collection intcoll = new Int32Collection();

                                        foreach (MeshFace Face in gg.solutionMesh.Faces)
                                        {
                                            intcoll.Add(Face.A);
                                            intcoll.Add(Face.B);
                                            intcoll.Add(Face.C);

                                        }

                                        foreach (Point3f p3f in gg.solutionMesh.Vertices)
                                        {
                                            Point3d p3d = (Point3d)p3f;
                                            // Meshes are placed at the genome's point on the first
                                            // axis, pts[0].
                                            pts2.Add(new Point3D(p3d.X + pts[0].X, p3d.Y + pts[0].Y, p3d.Z + pts[0].Z));
                                        }

                                        MeshGeometry3D meshGeometry = new MeshGeometry3D
                                        {
                                            Positions = pts2,
                                            TriangleIndices = intcoll
                                        };
                                        pointMeshGeom =
                                            new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperatureColor));
                                        pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperatureColor);
                                        solMeshDisplayed = true;
                                        occPos.Add(meshGeometry.Bounds);
                                    }
                                    else
                                    {
                                        if (MultiAxeViewScaling == true)
                                        {
                                            // Width falls with stacking rank. tubeHeight =
                                            // ((cslope * totcount - z)^power - headDist) /
                                            // baseline runs from 0 at rank 0 toward -1 at the top,
                                            // moving the width from MultiAxeViewLineWidth toward
                                            // MultiAxeViewLineWidthMin. With cslope 1, totcount 4,
                                            // power 1 and rank 2, tubeHeight = (2 - 4) / 4 = -0.5,
                                            // so widths 2 and 1 give 1.5.
                                            double tubeHeight = (Math.Pow(cslope * (double)totcount - pts[0].Z, thicknessPower) - headDist) / baseline;
                                            double tubeCrossSectionWidth = lineWidthMax + tubeHeight * lineWidthRange;


                                            pointMesh.AddTube(pts, tubeCrossSectionWidth, MultiAxeViewPipeRes, false);
                                        }
                                        else
                                        {
                                            // Without stacking, every tube has the base width.
                                            pointMesh.AddTube(pts, tubeLineWidth, MultiAxeViewPipeRes, false);
                                        }

                                        pointMeshGeom =
                                            new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperatureColor));
                                    }
                                    break;

                                case DisplayType.NonFront: 
                                    #region prep colors
                                    // NonFront tubes match the Front ones but use
                                    // NonFrontTransparency.
                                    SolidColorBrush newemperatureColor2 = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                                    newemperatureColor2.Opacity = this.NonFrontTransparency;
                                    #endregion

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                    {
                                        Point3DCollection pts2 = new Point3DCollection();

                                        Int32Collection intcoll = new Int32Collection();

                                        foreach (MeshFace Face in gg.solutionMesh.Faces)
                                        {
                                            intcoll.Add(Face.A);
                                            intcoll.Add(Face.B);
                                            intcoll.Add(Face.C);

                                        }

                                        foreach (Point3f p3f in gg.solutionMesh.Vertices)
                                        {
                                            Point3d p3d = (Point3d)p3f;
                                            pts2.Add(new Point3D(p3d.X + pts[0].X, p3d.Y + pts[0].Y, p3d.Z + pts[0].Z));
                                        }

                                        MeshGeometry3D meshGeometry = new MeshGeometry3D
                                        {
                                            Positions = pts2,
                                            TriangleIndices = intcoll
                                        };
                                        pointMeshGeom =
                                            new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperatureColor2));
                                        pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperatureColor2);
                                        solMeshDisplayed = true;
                                        occPos.Add(meshGeometry.Bounds);
                                    }
                                    else
                                    {
                                        if (MultiAxeViewScaling == true)
                                        {
                                            double tubeHeight = (Math.Pow(cslope * (double)totcount - pts[0].Z, thicknessPower) - headDist) / baseline;
                                            double tubeCrossSectionWidth = lineWidthMax + tubeHeight * lineWidthRange;


                                            pointMesh.AddTube(pts, tubeCrossSectionWidth, MultiAxeViewPipeRes, false);
                                        }
                                        else
                                        {
                                            pointMesh.AddTube(pts, tubeLineWidth, MultiAxeViewPipeRes, false);
                                        }

                                        pointMeshGeom=
                                            new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperatureColor2));

                                    }
                                    break;

                                case DisplayType.History:
                                    SolidColorBrush newemperature4Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 200, 100));
                                    newemperature4Color.Opacity = GenomesDisplayOpacity[visualsind];
                                    // History tubes are not drawn as meshes; they are pale yellow
                                    // with the pool opacity and use the same width rule.
                                    if (MultiAxeViewScaling == true)
                                    {
                                        double tubeHeight = (Math.Pow(cslope * (double)totcount - pts[0].Z, thicknessPower) - headDist) / baseline;
                                        double tubeCrossSectionWidth = lineWidthMax + tubeHeight * lineWidthRange;

                                        pointMesh.AddTube(pts, tubeCrossSectionWidth, MultiAxeViewPipeRes, false);
                                    }
                                    else
                                    {
                                        pointMesh.AddTube(pts, tubeLineWidth, MultiAxeViewPipeRes, false);
                                    }
                                    pointMeshGeom=
                                        new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature4Color));
                                    
                                    break;
                                
                                // Halo tube at twice the base width with the full pool opacity,
                                // unlike the 40 % halo in the scatter view.
                                case DisplayType.PreferredObjective:
                                    
                                    #region Prep Emperature
                                    SolidColorBrush newemperature5Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(1,1,255));
                                    newemperature5Color.Opacity = GenomesDisplayOpacity[visualsind];
                                    #endregion

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region Check if shape is already shown in the displayed group of front
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check1 = true;
                                    // Same duplicate check as in the scatter view: Front and
                                    // NonFront pools, stopping before the last pool, by reference
                                    // or equal objectives.
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check1 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check1 = false;
                                                }
                                                if (!check1) { break; }
                                            }
                                        }
                                    }
                                    #endregion

                                    if (check1)
                                    {
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.showSolutionMeshByDistanceFactor && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts2 = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);

                                            }

                                            foreach (Point3f p3f in gg.solutionMesh.Vertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts2.Add(new Point3D(p3d.X + pts[0].X, p3d.Y + pts[0].Y, p3d.Z + pts[0].Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts2,
                                                TriangleIndices = intcoll
                                            };
                                            pointMeshGeom=
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature5Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature5Color);

                                            pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                            solMeshDisplayed = true;
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            // With stacking, the main tube takes the ranked width
                                            // and the halo stays at twice the base width.
                                            if (MultiAxeViewScaling == true)
                                            {
                                                double tubeHeight = (Math.Pow(cslope * (double)totcount - pts[0].Z, thicknessPower) - headDist) / baseline;
                                                double tubeCrossSectionWidth = lineWidthMax + tubeHeight * lineWidthRange;


                                                pointMesh.AddTube(pts, tubeCrossSectionWidth, MultiAxeViewPipeRes, false);
                                                pointMesh2.AddTube(pts, (double)tubeLineWidth*
                                                (double)TubeLineWidthFactorSolutions,MultiAxeViewPipeRes, false);

                                            }
                                            else
                                            {
                                            pointMesh2.AddTube(pts, (double)tubeLineWidth*
                                                (double)TubeLineWidthFactorSolutions,MultiAxeViewPipeRes, false);
                                            pointMesh.AddTube(pts, (double)tubeLineWidth, MultiAxeViewPipeRes, false);
                                            }
                                            pointMeshGeom =
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature5Color));

                                        }
                                    }
                                    else
                                    {
                                        // Already drawn as Front or NonFront: only the halo tube.
                                        pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                    }
                                    SolidColorBrush Halo5Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb(1, 1, 255));
                                    Halo5Emperature.Opacity = GenomesDisplayOpacity[visualsind];
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo5Emperature));
                                    break;

                                // Magenta version; as in the scatter view, its mesh test leaves
                                // out the overlap flag.
                                case DisplayType.PreferredGenetic:
                                    #region Prep Emperature
                                    SolidColorBrush newemperature6Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 1, 200));
                                    newemperature6Color.Opacity = GenomesDisplayOpacity[visualsind];
                                    #endregion

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region Check if shape already shown as element of front
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check2 = true;
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check2 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check2 = false;
                                                }
                                                if (!check2) { break; }
                                            }
                                        }
                                    }
                                    #endregion


                                    if (check2)
                                    {
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts2 = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);
                                            }

                                            foreach (Point3f p3f in gg.solutionMesh.Vertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts2.Add(new Point3D(p3d.X + pts[0].X, p3d.Y + pts[0].Y, p3d.Z + pts[0].Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts2,
                                                TriangleIndices = intcoll
                                            };

                                            pointMeshGeom =
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature6Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature6Color);
                                            
                                            pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                            solMeshDisplayed = true;
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            if (MultiAxeViewScaling == true)
                                            {
                                                double tubeHeight = (Math.Pow(cslope * (double)totcount - pts[0].Z, thicknessPower) - headDist) / baseline;
                                                double tubeCrossSectionWidth = lineWidthMax + tubeHeight * lineWidthRange;

                                                // With stacking, the ranked width is doubled for
                                                // this main tube.
                                                pointMesh.AddTube(pts, tubeCrossSectionWidth *
                                                (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);

                                            }
                                            else
                                            {
                                                pointMesh.AddTube(pts, (double)tubeLineWidth, MultiAxeViewPipeRes, false);
                                            }
                                            pointMesh2.AddTube(pts, (double)tubeLineWidth *
                                                (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                            // After either branch, a base-width tube is added to
                                            // the same main mesh, so the main shape holds two
                                            // tubes in this case.
                                            pointMesh.AddTube(pts, (double)tubeLineWidth, MultiAxeViewPipeRes, false);
                                            pointMeshGeom =
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature6Color));

                                        }
                                    }
                                    else
                                    {
                                        pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                    }
                                    SolidColorBrush Halo6Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 1, 200));
                                    Halo6Emperature.Opacity = GenomesDisplayOpacity[visualsind];
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo6Emperature));
                                    break;
                                // Yellow version; its mesh test also leaves out the overlap flag,
                                // and the tube has the base width with no stacking rule.
                                case DisplayType.Marked: 

                                    SolidColorBrush newemperature7Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 1));
                                    newemperature7Color.Opacity = GenomesDisplayOpacity[visualsind];

                                    if (setVisibleIndividualsSolutionMeshVisibilityTo == -1)
                                    {
                                        gg.showSolutionMesh = !gg.showSolutionMesh;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo == 0)
                                    {
                                        gg.showSolutionMesh = false;
                                    }
                                    else if (setVisibleIndividualsSolutionMeshVisibilityTo >= 0)
                                    {
                                        gg.showSolutionMesh = true;
                                    }

                                    #region Check if shape is currently beeing shown in also rendered objective sets
                                    // only show a cp as preferred if it is not allready part of the Output-==Front
                                    bool check3 = true;
                                    for (int i = 0; i < GenomesDisplayType.Count - 1; i++)
                                    {
                                        if (GenomesDisplayType[i] == DisplayType.Front || GenomesDisplayType[i] == DisplayType.NonFront)
                                        {
                                            if (GenomesToDisplay[i].Count != 0)
                                            {
                                                if (GenomesToDisplay[i].Contains(gg))
                                                {
                                                    check3 = false;
                                                }
                                                else if (checkHasSameObjectives(GenomesToDisplay[i], gg))
                                                {
                                                    check3 = false;
                                                }
                                                if (!check3) { break; }
                                            }
                                        }
                                    }
                                    #endregion

                                    
                                    
                                    if (check3)
                                    {
                                        if (gg.showSolutionMesh && ga.ShowSolutionsMeshes && gg.solutionMesh != null)
                                        {
                                            Point3DCollection pts2 = new Point3DCollection();

                                            Int32Collection intcoll = new Int32Collection();

                                            foreach (MeshFace Face in gg.solutionMesh.Faces)
                                            {
                                                intcoll.Add(Face.A);
                                                intcoll.Add(Face.B);
                                                intcoll.Add(Face.C);
                                            }

                                            foreach (Point3f p3f in gg.solutionMesh.Vertices)
                                            {
                                                Point3d p3d = (Point3d)p3f;
                                                pts2.Add(new Point3D(p3d.X + pts[0].X, p3d.Y + pts[0].Y, p3d.Z + pts[0].Z));
                                            }

                                            MeshGeometry3D meshGeometry = new MeshGeometry3D
                                            {
                                                Positions = pts2,
                                                TriangleIndices = intcoll
                                            };

                                            pointMeshGeom =
                                                new GeometryModel3D(meshGeometry, new DiffuseMaterial(newemperature7Color));
                                            pointMeshGeom.BackMaterial = new DiffuseMaterial(newemperature7Color);
                                            
                                            pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                            solMeshDisplayed = true;
                                            occPos.Add(meshGeometry.Bounds);
                                        }
                                        else
                                        {
                                            pointMesh2.AddTube(pts, (double)tubeLineWidth *
                                            (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                            pointMesh.AddTube(pts, (double)tubeLineWidth, MultiAxeViewPipeRes, false);
                                            pointMeshGeom =
                                                new GeometryModel3D(pointMesh.ToMesh(false), new DiffuseMaterial(newemperature7Color));

                                        }
                                    }
                                    else
                                    {
                                        pointMesh2.AddTube(pts, (double)tubeLineWidth * (double)TubeLineWidthFactorSolutions, MultiAxeViewPipeRes, false);
                                    }
                                    SolidColorBrush Halo7Emperature = new SolidColorBrush(System.Windows.Media.Color.FromRgb(250, 250, 1));
                                    Halo7Emperature.Opacity = GenomesDisplayOpacity[visualsind];
                                    pointMeshGeom2 = new GeometryModel3D(pointMesh2.ToMesh(false), new DiffuseMaterial(Halo7Emperature));

                                    break;
                                default:
                                    break;
                            }
                            #endregion

                            ModelUIElement3D p2 = new ModelUIElement3D();
                            p2.Model = pointMeshGeom;
                            // For tubes, an empty translate transform in a group is attached,
                            // which leaves the position unchanged; mesh shapes get no transform.
                            if (solMeshDisplayed == false)
                            { // make center of rotation equal to geometry-center
                                Transform3DGroup transformGroupTrafics = new Transform3DGroup();
                                TranslateTransform3D translateTransformUpdateableRot15Traffic = new TranslateTransform3D();
                                transformGroupTrafics.Children.Add(translateTransformUpdateableRot15Traffic);
                                p2.Transform = transformGroupTrafics;
                            }
                            // Registered with the owner, the container and GenomesForShapes, as in
                            // the scatter view, so clicks on tubes map to genomes.
                            owner.AddSolutionToViewport(p2,gg);
                            container.Children.Add(p2);
                            owner.GenomesForShapes.Add(p2, gg);




                            // The halo is not hit-testable, so clicks reach the main tube.
                            ModelUIElement3D p3 = new ModelUIElement3D();
                            p3.Model = pointMeshGeom2;
                            p3.IsHitTestVisible = false;

                            container.Children.Add(p3);
                            // Rank label 4 units beyond the first axis point.
                            if (m_showFrontRank)
                            {
                                containerAncestorsText.Children.Add(new BillboardTextVisual3D()
                                {
                                    Text = gg.rank.ToString(),
                                    Position = new Point3D(pts[0].X + 4, pts[0].Y + 4, pts[0].Z + 4),
                                    DepthOffset = 0.0001
                                });
                            }

                            if (ga.m_showHypEFitness)
                            {
                                if (GenomesDisplayType[visualsind] != DisplayType.History || ga.m_showHistorySolutions)
                                {
                                    // The HypE label is placed from displayPos, the genome's last
                                    // scatter-view position, not from its tube.
                                    if (GenomesDisplayShowHypEFitness[visualsind])
                                    {
                                        containerAncestorsText.Children.Add(
                                            new BillboardTextVisual3D()
                                            {
                                                Text = (Math.Round((decimal)gg.HypeFitness, 2)).ToString(),
                                                Position = new Point3D(gg.displayPos[0] + 4, gg.displayPos[1] + 4, gg.displayPos[2] + 4),
                                                DepthOffset = 0.1
                                            });
                                    }
                                }
                            }

                            // Both counters advance only for genomes that were drawn, in step with
                            // the first pass.
                            sizeIndDummyForVolatileScaling++;
                            i2i++;
                        }
                    }
                }
                // Shapes join view1 in one container after all pools.
                owner.view1.Children.Add(container);

                if (ga.CaptureViewportToFileOnUpdate)
                {
                    takeHiResScreenShot(2.0);
                }
                #endregion
            }
           }catch (Exception ef)
            {
                // Logs the message and inner exception to the Rhino command line and returns
                // normally, so callers such as property setters never see the failure.
                RhinoApp.WriteLine("Error in updateSolutionGraphics: \n" + ef.Message + "\nInnerException: " + ef.InnerException);
            }
        }

        /// <summary>
        /// Refreshes the side charts: the owner draws the convergence diagrams first, then ga
        /// updates its genetic distance graph.
        /// </summary>
        public void updateDiagrams()
        {
            this.owner.drawConvergenceDiagrams();
            ga.UpdateGeneticDistanceGraph();
        }

        #endregion

        #region Windows Form Function Support
        /// <summary>
        /// Refresh makes the objectives grid re-read its items, which picks up values changed
        /// inside existing rows.
        /// </summary>
        public void updateGrids()
        {
            owner.ObjectivesDataGrid.Items.Refresh();
            
        }
        #endregion


        /// <summary>
        /// True when some genome in pool has the same objective values as individual, compared by
        /// position and exactly. Only as many values as the pool genome has are compared, so a
        /// shorter pool genome can match on the first values alone. An index error from a shorter
        /// individual is caught and the method returns false.
        /// </summary>
        private Boolean checkHasSameObjectives(List<Genome> pool, Genome individual)
        {
            Boolean ret = false;
            try
            {
                foreach (Genome g in pool)
                {
                    Boolean identical = true;
                    int i = 0;
                    foreach (Objective o in g._objectives)
                    {
                        if (individual._objectives[i].value != o.value)
                        {
                            identical = false;
                        }
                        i++;
                    }
                    if (identical == true)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Same test against plain value lists: a list matches when each of its values equals
        /// individual's objective at the same index, so {1.0, 2.0} matches objectives 1.0, 2.0,
        /// 3.0. Index errors are caught and give false.
        /// </summary>
        private Boolean checkHasSameObjectivesArray(List<List<double>> pool, Genome individual)
        {
            Boolean ret = false;
            try
            {
                foreach (List<double> g in pool)
                {
                    Boolean identical = true;
                    int i = 0;
                    foreach (double o in g)
                    {
                        if (individual._objectives[i].value != o)
                        {
                            identical = false;
                        }
                        i++;
                    }
                    if (identical == true)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch { }
            return ret;

        }

        #region Other functions
        /// <summary>
        /// Bubble sort by X in place, ascending. Passes repeat until one makes no swap, so equal X
        /// values keep their order, and the cost grows with the square of the point count.
        /// </summary>
        private void SortByX(ref List<Point3D> vertices)
        {
            Boolean sorted;

            do
            {
                sorted = true;
                for (int i = 0; i < vertices.Count - 1; i++)
                {
                    if (vertices[i].X > vertices[i + 1].X)
                    {
                        Point3D temp = vertices[i];
                        vertices[i] = vertices[i + 1];
                        vertices[i + 1] = temp;
                        sorted = false;
                    }
                }
            } while (!sorted);
        }

        /// <summary>
        /// Converts String to Double using the INVARIANT Culture, returning the default on failure
        /// </summary>
        /// <param name="In"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public static double ToDouble(string In, double Default)
        {
            // Commas become dots before parsing with the invariant culture, so "1,5" and "1.5"
            // both give 1.5, and "1,000" becomes "1.000", which gives 1. Any parse failure,
            // including empty text, returns Default. In must not be null, since Replace runs
            // before the try.
            In = In.Replace(",", ".");
            try
            {
                return double.Parse(In, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return Default;
            }
        }
        /// <summary>
        /// Converts String to Double using the INVARIANT Culture; on failure rethrows or returns 0
        /// </summary>
        /// <param name="In"></param>
        /// <param name="UseExceptions"></param>
        /// <returns></returns>
        public static double ToDouble(string In, bool UseExceptions)
        {
            // Same conversion. On failure it either rethrows the parse exception or returns 0, so
            // "abc" gives 0 when UseExceptions is false.
            In = In.Replace(",", ".");
            try
            {
                return double.Parse(In, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception exx)
            {
                if (UseExceptions)
                {
                    throw exx;
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion



    }
}
