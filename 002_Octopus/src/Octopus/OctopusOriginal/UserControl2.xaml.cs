/*
 * Runs the WPF panel for an optimization session that is driven by the shared `ga` object. The
 * start, stop and reset buttons enable and disable each other and call into `ga`. While a run is
 * active, a StopDialog runs on its own background thread with its own dispatcher. A HelixToolkit
 * viewport shows solutions as ModelUIElement3D elements, and GenomesForShapes maps each element
 * back to its Genome so the hover and click handlers can highlight, select and zoom.
 * drawConvergenceDiagrams turns the archive history into per-objective point collections on each
 * output parameter, which a data grid redraws after a refresh. The constructor must run before any
 * handler, because it creates mainViewModel_, binds the grids and sets DataContext.
 */
using GalapagosComponents;
using Grasshopper.Kernel.Parameters;
using HelixToolkit.Wpf;
using Octopus.OctopusOriginal;
using Rhino;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Interaction logic for UserControl2.xaml
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Genome of the most recently left-clicked sphere. sphere3D_MouseDown resets it to null
        /// before looking it up, and view1_MouseDown reads it together with sphereHit to decide
        /// whether to show or hide the popup menu.
        /// </summary>
        public Genome currentMenuGenome;
        /// <summary>
        /// Genomes toggled by clicking spheres, used as a set. sphere3D_MouseDown checks Contains
        /// before Add, so a click never adds a duplicate; a second click on the same sphere removes
        /// it again.
        /// </summary>
        public List<Genome> currentArrowGenome;

        /// <summary>
        /// Created in the constructor and also set as DataContext, so XAML bindings and the code
        /// here share one view model instance.
        /// </summary>
        public MainViewModel mainViewModel_;
        /// <summary>
        /// Raised by sphere3D_MouseDown and consumed by view1_MouseDown. A bubbling MouseDown
        /// reaches the sphere element before its viewport ancestor, which lets view1_MouseDown tell
        /// a click on a solution apart from a click on empty space.
        /// </summary>
        bool sphereHit;
        public GA ga;
        /// <summary>
        /// Background thread that hosts the StopDialog. parallelInterfaceWindow sets it and GAStop
        /// aborts it.
        /// </summary>
        private Thread newWindowThread;
        /// <summary>
        /// The dialog is created on newWindowThread, so only that thread's dispatcher may touch it.
        /// Other threads must marshal calls through BeginInvoke.
        /// </summary>
        private StopDialog interfaceWindow_par;
        private MouseHandlingMode mouseHandlingMode;
        private System.Windows.Point origZoomAndPanControlMouseDownPoint;
        private System.Windows.Point origContentMouseDownPoint;
        private MouseButton mouseButtonDown;
        private Rect prevZoomRect;
        private double prevZoomScale;
        private bool prevZoomRectSet;
        /// <summary>
        /// Assigned a red-to-green gradient in the constructor.
        /// </summary>
        public System.Windows.Media.Brush ColorScheme { get; set; }//static colormap with colors for solutions
        public System.Windows.Media.Brush ColorScheme2 { get; set; }

        public IList<string> Categories { get; set; }

        /// <summary>
        /// Starts a new thread for the StopDialog. Because the thread is a background thread, it
        /// does not keep the process alive on exit. Any failure while creating or starting the
        /// thread is ignored, so the run can still start without the dialog.
        /// </summary>
        private void parallelInterfaceWindow()
        {
            try
            {
                newWindowThread = new Thread(new ThreadStart(ThreadStartingPoint));
                newWindowThread.SetApartmentState(ApartmentState.MTA);
                newWindowThread.IsBackground = true;
                newWindowThread.Start();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Entry point of the dialog thread. The window is created here so that it belongs to this
        /// thread's dispatcher. Dispatcher.Run then pumps that thread's message loop; without it
        /// the window would appear but never process input. The call blocks until the dispatcher
        /// shuts down.
        /// </summary>
        private void ThreadStartingPoint()
        {
            interfaceWindow_par = new StopDialog(ga, this);
            interfaceWindow_par.Show();
            System.Windows.Threading.Dispatcher.Run();
        }
        
        // </RoutedEvents>
		//controller events. Starts and stops the genetic algorithm. 
        private void Start_EventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            // A plain start passes withPresets as false; StartWithPresetsButton_Click is the only
            // handler that passes true.
            GAStart();
        }

        private void StartWithPresetsButton_Click(object sender, RoutedEventArgs e)
        {
            GAStart(true);
        }

        /// <summary>
        /// Puts the buttons back in their idle state, the inverse of GAStart: Start and Reset
        /// enabled, Stop disabled.
        /// </summary>
        public void GAStop()
        {
            StartButton.IsEnabled = true;
            StopButton.IsEnabled = false;
            ResetButton.IsEnabled = true;
            try
            {
                //close waitbox
                interfaceWindow_par.BeginInvoke(new Action(() => interfaceWindow_par.Close()));
                newWindowThread.Abort();
            }
            catch 
            {
            }
            // Cleared only after the UI and dialog steps, so the buttons are already back in the
            // idle state when the flag drops.
            ga.running = false;
            // Only when minimizeRhinoOnStart is set is the interface window re-parented to the
            // Grasshopper editor and Rhino maximized again through its Maximize command.
            if (ga.minimizeRhinoOnStart)
            {
                ga.owner_.interfaceWindow.Owner = Grasshopper.Instances.DocumentEditor;// parent to make sure Rhino window stays in front and not the otpimizationwindow
                RhinoApp.RunScript("Maximize", false);//unminimize Rhino window
            }
            
        }
        /// <summary>
        /// Switches the buttons into running state: Stop enabled, Start and Reset disabled, so a
        /// second start or a reset cannot be issued mid-run.
        /// </summary>
        public void GAStart(bool withPresets = false)
        {
            StartButton.IsEnabled = false;
            StopButton.IsEnabled = true;
            ResetButton.IsEnabled = false;
            // The recalculation prompt is hidden on both the `ga` flag and the view-model flag, so
            // neither side keeps it showing once a run starts.
            ga.ScheduledRecalcViewportSolutionsMessageVisible = false;
            mainViewModel_.RecalcViewportSolutionsMessageVisible = false;
            // The stop dialog is opened only for continuous runs; in SingleStepping mode no dialog
            // thread is created, and GAStop's close attempt then falls into its catch.
            if (!ga.SingleStepping)
            {
                try
                {
                    parallelInterfaceWindow();
                }
                catch 
                {
                }
            }
            
            // Called after the dialog thread has been started, so the dialog already has its own
            // dispatcher, independent of this one, when the run begins.
            ga.Go(withPresets);
        }

        private void Stop_EventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            GAStop();
        }

        private void Reset_EventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            ga.Reset();
        }
        /// <summary>
        /// Maps each viewport element to the genome it displays. Sphere_MouseEnter reads it with
        /// the indexer and no guard, so every element wired through AddSolutionToViewport needs an
        /// entry before the mouse can reach it.
        /// </summary>
        public Dictionary<ModelUIElement3D, Genome> GenomesForShapes = new Dictionary<ModelUIElement3D, Genome>();
		/// <summary>
		/// Popup host set through setMenu. view1_MouseDown calls showMenu and hideMenu on it, so
		/// setMenu must be called before the viewport receives any click.
		/// </summary>
		MainInteractionForm mainInterfaceWindow;
        public void setMenu(MainInteractionForm mainInterfaceWindow_)
        {
            this.mainInterfaceWindow = mainInterfaceWindow_;
        }
		

		/// <summary>
		/// Stores ga before InitializeComponent. Camera setup has to follow InitializeComponent,
		/// because view1 exists only after the XAML is loaded.
		/// </summary>
		public UserControl2(GA ga_)
        {
            ga = ga_;
            //
            // Required to initialize variables
            //
            InitializeComponent();

            //setup the camera
            view1.LookAt(new Point3D(0, 0, 30), 600, 0);
            view1.DefaultCamera = view1.Camera; // make sure the pan and zoom functions work, otherwise it's done relatively to camtarget (0,0,0)


            // Initialized before the MainViewModel is built, so the view model never sees a null
            // selection list.
            currentArrowGenome = new List<Genome>();
            

            // The view model receives both this control and ga, and becomes the DataContext right
            // after.
            mainViewModel_ = new MainViewModel(this, ga);

            DataContext = mainViewModel_;

            // Both objective grids take ga.Outputs directly as ItemsSource and DataContext.
            // drawConvergenceDiagrams writes polygon points onto these same output objects and
            // then refreshes the convergence grid.
            this.ObjectivesDataGrid.ItemsSource = mainViewModel_.ga.Outputs;
            this.ObjectivesDataGrid.DataContext = mainViewModel_.ga.Outputs;
            this.ObjectivesConvergenceDiagramDataGrid.ItemsSource = mainViewModel_.ga.Outputs;
            this.ObjectivesConvergenceDiagramDataGrid.DataContext = mainViewModel_.ga.Outputs;

            ColorScheme = BrushHelper.CreateGradientBrush(new[] { System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Green }, false); //___ objective rainbow color gradient
            // Hands the two named controls GAStat and GAStat2 over to ga, so ga can reach them
            // directly.
            ga.GAstat = GAStat;
            ga.GAstat2 = GAStat2;
        }
        /// <summary>
        /// For a window of archive history entries ending at the timeline slider, this computes
        /// per-objective maxima (mads) and minima (nads) over all genomes of each entry and over
        /// its Pareto front only (madsFront, nadsFront). It scales them into a 500 by 50 box and
        /// stores closed polygons plus a tick pattern on each output parameter. Any exception is
        /// written to the Rhino command line instead of propagating.
        /// </summary>
        public void drawConvergenceDiagrams()//needs to be called from the backend to redraw the convergence diagrams
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Vertical extent of every diagram. Y is flipped as height minus the scaled value,
                // because WPF y grows downward: the window maximum lands at y 0 and the minimum at
                // y 50.
                int height = 50;

                if (ga.m_solutionsArchive_history != null && ga.Outputs != null)
                {
                    // Math.Min clamps the slider to the history length, so index l below never
                    // passes the last entry even if the slider runs ahead of the history.
                    int archiveHistorySliderPosition = Math.Min(ga.m_solutionsArchive_history.Count, mainViewModel_.TimelineSliderPosition);//e.g. we have history [0-10], and the users watches no.5. Timeline position is 6. So we need to start at the 6th entry, so history[1] and show elements [1-5] in the diagram with an x-Axis going from 1 to 5 (plus 4 for the quarters, = 9)
                    // Polygons are built only with more than two history entries, at least one
                    // output, a positive window size and a slider past 1. Otherwise every output's
                    // polygons are cleared, which empties the diagrams. Example: history 10,
                    // slider 6, NoOfHistorySolutions 3 gives l = 3, 4, 5.
                    if (ga.m_solutionsArchive_history.Count > 2 && ga.Outputs.Count != 0 && mainViewModel_.NoOfHistorySolutions > 0 && archiveHistorySliderPosition > 1)
                    {
                        List<List<System.Windows.Point>> nads = new List<List<System.Windows.Point>>();
                        List<List<System.Windows.Point>> mads = new List<List<System.Windows.Point>>();
                        List<List<System.Windows.Point>> nadsFront = new List<List<System.Windows.Point>>();
                        List<List<System.Windows.Point>> madsFront = new List<List<System.Windows.Point>>();

                        // Math.Max keeps the start at zero when the window is larger than the
                        // slider position. Example: slider 4 and window 10 gives l = 0 to 3.
                        for (int l = Math.Max(0, archiveHistorySliderPosition - mainViewModel_.NoOfHistorySolutions); l < archiveHistorySliderPosition; l++)
                        {

                            List<Genome> tempArchive = ga.m_solutionsArchive_history[l];
                            // Empty entries add no point, so a curve can have fewer points than
                            // the window has entries. X positions are later derived from point
                            // order j, not from l, so such gaps collapse rather than leave holes.
                            if (tempArchive.Count == 0)
                            {
                                //nothing to evaluate - skip this index
                            }
                            else
                            {
                                List<Genome> front = new List<Genome>();
                                List<Genome> dominated = new List<Genome>();
                                // Fills front and dominated from an array copy of the entry; only
                                // front is read below.
                                ga.PartitionIntoParetoFront(tempArchive.ToArray(), front, dominated);

                                List<double> maxForEachObjective = new List<double>();
                                // The objective count comes from the entry's first genome, so
                                // every genome in the entry is expected to have no more objectives
                                // than that one. A longer list would index past
                                // maxForEachObjective.
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    // Seeding with Double.MinValue and Double.MaxValue means any
                                    // real value replaces them. If every value of an objective is
                                    // filtered out, the seeds themselves are stored as the point.
                                    maxForEachObjective.Add(Double.MinValue);
                                }
                                List<double> minForEachObjective = new List<double>();
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    minForEachObjective.Add(Double.MaxValue);
                                }
                                foreach (Genome dg in tempArchive)
                                {
                                    for (int i = 0; i < dg._objectives.Count; i++)
                                    {
                                        // Values at or beyond one tenth of Double.MaxValue in
                                        // magnitude are skipped, so such extreme objective values
                                        // cannot stretch the range used for scaling.
                                        if (dg._objectives[i].value > -1.7976931348623158E+307 && dg._objectives[i].value < 1.7976931348623158E+307)
                                        {
                                            maxForEachObjective[i] = Math.Max(dg._objectives[i].value, maxForEachObjective[i]);
                                            minForEachObjective[i] = Math.Min(dg._objectives[i].value, minForEachObjective[i]);
                                        }
                                    }
                                }
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    // The per-objective lists are created lazily the first time
                                    // objective k is seen, because the list count is unknown until
                                    // the first non-empty entry.
                                    if (mads.Count <= k)
                                    {
                                        mads.Add(new List<System.Windows.Point> { });
                                    }
                                    if (nads.Count <= k)
                                    {
                                        nads.Add(new List<System.Windows.Point> { });
                                    }
                                    // Raw points: x is the history index l and y the unscaled
                                    // extreme. The Y is rescaled later against the whole window's
                                    // range.
                                    mads[k].Add(new System.Windows.Point(l, maxForEachObjective[k]));
                                    nads[k].Add(new System.Windows.Point(l, minForEachObjective[k]));
                                }

                                // Same min and max pass restricted to the Pareto front. Its lists
                                // receive a point in exactly the iterations where the all-genome
                                // lists do, so both curve sets have equal length.
                                List<double> maxForEachObjectiveFront = new List<double>();
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    maxForEachObjectiveFront.Add(Double.MinValue);
                                }
                                List<double> minForEachObjectiveFront = new List<double>();
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    minForEachObjectiveFront.Add(Double.MaxValue);
                                }
                                foreach (Genome dg in front)
                                {
                                    for (int i = 0; i < dg._objectives.Count; i++)
                                    {
                                        if (dg._objectives[i].value > -1.7976931348623158E+307 && dg._objectives[i].value < 1.7976931348623158E+307)
                                        {
                                            maxForEachObjectiveFront[i] = Math.Max(dg._objectives[i].value, maxForEachObjectiveFront[i]);
                                            minForEachObjectiveFront[i] = Math.Min(dg._objectives[i].value, minForEachObjectiveFront[i]);
                                        }
                                    }
                                }
                                for (int k = 0; k < tempArchive[0]._objectives.Count; k++)
                                {
                                    if (madsFront.Count <= k)
                                    {
                                        madsFront.Add(new List<System.Windows.Point> { });
                                    }
                                    if (nadsFront.Count <= k)
                                    {
                                        nadsFront.Add(new List<System.Windows.Point> { });
                                    }
                                    madsFront[k].Add(new System.Windows.Point(l, maxForEachObjectiveFront[k]));
                                    nadsFront[k].Add(new System.Windows.Point(l, minForEachObjectiveFront[k]));
                                }
                            }
                        }
                        // mx and mn hold, per objective, the largest maximum and smallest minimum
                        // across the whole window. Both the all-genome and the front diagrams are
                        // scaled against this one range, so their heights stay comparable. The
                        // count comes from history[0][0], so an empty first entry throws and is
                        // logged by the outer catch.
                        List<double> mx = new List<double>();
                        for (int k = 0; k < ga.m_solutionsArchive_history[0][0]._objectives.Count; k++)
                        {
                            mx.Add(Double.MinValue);
                        }
                        List<double> mn = new List<double>();
                        for (int k = 0; k < ga.m_solutionsArchive_history[0][0]._objectives.Count; k++)
                        {
                            mn.Add(Double.MaxValue);
                        }
                        for (int i = 0; i < ga.m_solutionsArchive_history[0][0]._objectives.Count; i++)
                        {
                            // mads[i] and nads[i] were appended in the same iterations, so they
                            // share an index range j.
                            for (int j = 0; j < mads[i].Count; j++)
                            {
                                mx[i] = Math.Max(mx[i], mads[i][j].Y);
                                mn[i] = Math.Min(mn[i], nads[i][j].Y);
                            }
                        }
                        //create the polygon needed to draw the convergence diagram

                        List<List<System.Windows.Point>> xads = new List<List<System.Windows.Point>>();
                        List<List<System.Windows.Point>> yads = new List<List<System.Windows.Point>>();
                        for (int i = 0; i < ga.m_solutionsArchive_history[0][0]._objectives.Count; i++)
                        {
                            // Pixels per objective unit. Example: mn 10, mx 20 gives 5; a value of
                            // 14 maps to 50 - 5*4 = 30. When mx equals mn, this is positive
                            // infinity and every Y becomes NaN, since zero times infinity is NaN
                            // in double arithmetic.
                            double howmuch = height / (mx[i] - mn[i]);
                            for (int j = 0; j < mads[i].Count; j++)
                            {
                                if (xads.Count <= i)
                                {
                                    xads.Add(new List<System.Windows.Point> { });
                                }
                                if (yads.Count <= i)
                                {
                                    yads.Add(new List<System.Windows.Point> { });
                                }
                                double howmany = j;
                                // Spreads the points evenly over 500 units starting at 0. Example:
                                // 5 points sit at x 0, 100, 200, 300, 400, so the last point falls
                                // one step short of 500.
                                howmany = (double)500 / nads[i].Count * howmany;
                                xads[i].Add(new System.Windows.Point(howmany, height - (howmuch * (mads[i][j].Y - mn[i]))));
                                yads[i].Add(new System.Windows.Point(howmany, height - (howmuch * (nads[i][j].Y - mn[i]))));
                            }
                        }

                        List<List<System.Windows.Point>> xadsFront = new List<List<System.Windows.Point>>();
                        List<List<System.Windows.Point>> yadsFront = new List<List<System.Windows.Point>>();
                        for (int i = 0; i < ga.m_solutionsArchive_history[0][0]._objectives.Count; i++)
                        {
                            double howmuch = height / (mx[i] - mn[i]);
                            for (int j = 0; j < madsFront[i].Count; j++)
                            {
                                if (xadsFront.Count <= i)
                                {
                                    xadsFront.Add(new List<System.Windows.Point> { });
                                }
                                if (yadsFront.Count <= i)
                                {
                                    yadsFront.Add(new List<System.Windows.Point> { });
                                }
                                // The front curves use their own count, which equals the
                                // all-genome count, so the x positions of both diagrams line up.
                                double howmany = ((double)500 / nadsFront[i].Count) * j;
                                xadsFront[i].Add(new System.Windows.Point(howmany, height - (howmuch * (madsFront[i][j].Y - mn[i]))));
                                yadsFront[i].Add(new System.Windows.Point(howmany, height - (howmuch * (nadsFront[i][j].Y - mn[i]))));
                            }
                        }

                        //assemble polygons for largest diagram
                        int o = 0;
                        // o walks the objective lists in step with ga.Outputs and is incremented
                        // for every output, including those with Modify off, so output number o
                        // always pairs with objective number o. The bound checks skip outputs
                        // beyond the objective count.
                        foreach (GHGA_NumParameters i in ga.Outputs)
                        {
                            if (i.Modify && o < xads.Count && o < yads.Count && o < xadsFront.Count && o < yadsFront.Count)
                            {
                                // maxHeight is the lowest screen point of the two minimum curves
                                // and minHeight the highest point of the two maximum curves,
                                // across both diagrams. They form the shared left edge of both
                                // polygons.
                                double maxHeight = Double.MinValue;
                                double minHeight = Double.MaxValue;
                                foreach (System.Windows.Point po in yads[o])
                                {
                                    maxHeight = Math.Max(po.Y, maxHeight);
                                }
                                foreach (System.Windows.Point po in xads[o])
                                {
                                    minHeight = Math.Min(po.Y, minHeight);

                                }
                                foreach (System.Windows.Point po in yadsFront[o])
                                {
                                    maxHeight = Math.Max(po.Y, maxHeight);
                                }
                                foreach (System.Windows.Point po in xadsFront[o])
                                {
                                    minHeight = Math.Min(po.Y, minHeight);
                                }

                                // all history convergencediagram
                                PointCollection localPolygonPts = new PointCollection();
                                // The outline runs up the left edge, along the maximum curve from
                                // left to right, then back along the minimum curve. This closes
                                // the band between the two curves.
                                localPolygonPts.Add(new System.Windows.Point(0, maxHeight));
                                localPolygonPts.Add(new System.Windows.Point(0, minHeight));

                                foreach (System.Windows.Point pnt in xads[o])
                                {
                                    localPolygonPts.Add(pnt);
                                }
                                // Reverse works in place on yads[o], which is not read again. The
                                // reversal makes the outline return right to left instead of
                                // crossing itself.
                                yads[o].Reverse();
                                foreach (System.Windows.Point pnt in yads[o])
                                {
                                    localPolygonPts.Add(pnt);
                                }

                                i.polygonPts = localPolygonPts;

                                //front diagram
                                PointCollection localPolygonPtsFront = new PointCollection();
                                localPolygonPtsFront.Add(new System.Windows.Point(0, maxHeight));
                                localPolygonPtsFront.Add(new System.Windows.Point(0, minHeight));

                                foreach (System.Windows.Point pnt in xadsFront[o])
                                {
                                    localPolygonPtsFront.Add(pnt);
                                }
                                // Same in-place reversal for the front band, which is assembled in
                                // the same order as the all-history polygon.
                                yadsFront[o].Reverse();
                                foreach (System.Windows.Point pnt in yadsFront[o])
                                {
                                    localPolygonPtsFront.Add(pnt);
                                }

                                i.polygonPtsFront = localPolygonPtsFront;

                                //Finally built the offset along the axis so that we can scroll...
                                PointCollection scaleoffsetPts = new PointCollection();
                                // Each column x gets three points, at y 10, y -1000 and y 10
                                // again. One point collection therefore traces a vertical stroke
                                // at every history column and returns to the baseline between
                                // them.
                                for (int k = 0; k < xadsFront[o].Count; k++)
                                {
                                    scaleoffsetPts.Add(new System.Windows.Point(xadsFront[o][k].X, 10));
                                    scaleoffsetPts.Add(new System.Windows.Point(xadsFront[o][k].X, -1000));
                                    scaleoffsetPts.Add(new System.Windows.Point(xadsFront[o][k].X, 10));
                                }
                                i.polygonPtsScale = scaleoffsetPts;
                            }
                            o++;
                        }
                    }
                    else//all objectives of type polygon are set to null in the else case
                    {
                        // Clearing the points on every output empties the diagrams whenever the
                        // window conditions above are not met.
                        foreach (GHGA_NumParameters i in ga.Outputs)
                        {
                            i.polygonPts = null;
                            i.polygonPtsFront = null;
                            i.polygonPtsScale = null;
                        }
                    }
                }
                
                try
                {
                    // The grid is bound to the same output objects, so a refresh is needed for its
                    // templates to re-read the new point collections. A failure here is logged
                    // separately from a failure in the computation.
                    this.ObjectivesConvergenceDiagramDataGrid.Items.Refresh();
                    //by this time, the SliderDataGrid's items should have polygonPts 
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("Error when refreshing the convergence diagrams: \n" + ex.Message + "\nInner Exception:" + ex.InnerException+"\nStackTrace:"+ex.StackTrace); // write error to rhino prompt

                }
                stopWatch.Stop();
            }
            catch (Exception ex)
            {
                Rhino.RhinoApp.WriteLine("Error when drawing the convergence diagrams: \n" + ex.Message + "\nInner Exception:" + ex.InnerException + "\nStackTrace:" + ex.StackTrace); // write error to rhino prompt

            }

        }

        /// <summary>
        /// Depth-first walk of the visual tree that adds every element of type T whose Name equals
        /// childName, and it keeps descending below matches. The match test casts to
        /// FrameworkElement and reads Name, so T is expected to be a FrameworkElement type.
        /// </summary>
        public static void FindChildGroup<T>(DependencyObject parent, string childName, ref List<T> list) where T : DependencyObject
        {

            // Confirm parent and childName are valid. 

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;

                if (childType == null)
                {
                    FindChildGroup<T>(child, childName, ref list);
                }
                else {
                    // If the child is not of the request child type child
                    if ((childType as FrameworkElement).Name == childName)
                    {
                        // add to list
                        list.Add(childType);
                    }
                    // recursively drill down the tree
                    FindChildGroup<T>(child, childName, ref list);
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match and stops. With a null or empty
        /// childName it returns the first element of type T at any depth. A typed element with a
        /// non-matching name is still searched below. A null parent returns null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {


            // Confirm parent and childName are valid. 
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;

                if (childType == null)
                {
                    // If the child is not of the request child type child
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                    continue;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Only wires the three mouse handlers. Adding the element to view1 and registering it in
        /// GenomesForShapes are left to the caller, and the Genome argument is not read here.
        /// </summary>
        public void AddSolutionToViewport(ModelUIElement3D element, Genome g)
        {
            
            
            //Listen to events
            element.MouseEnter += new System.Windows.Input.MouseEventHandler(Sphere_MouseEnter);
            element.MouseLeave += new System.Windows.Input.MouseEventHandler(Sphere_MouseLeave);
            element.MouseDown += new MouseButtonEventHandler(sphere3D_MouseDown);
        }
        /// <summary>
        /// Unlike AddSolutionToViewport, this also adds the element to the viewport's children.
        /// </summary>
        public void AddMenuToViewport(ModelUIElement3D element)
        {


            //Listen to events
            element.MouseEnter += new System.Windows.Input.MouseEventHandler(Menu_MouseEnter);
            element.MouseLeave += new System.Windows.Input.MouseEventHandler(Menu_MouseLeave);
            element.MouseDown += new MouseButtonEventHandler(Menu_MouseDown);
            view1.Children.Add(element);
        }

        /// <summary>
        /// Computes a horizontal vector perpendicular to the camera's look direction, projected
        /// onto the XY plane, and builds a quad 20 wide and 30 tall that hangs below the genome's
        /// display position. The quad is textured with a VisualBrush of a StackPanel.
        /// </summary>
        public void makeMenu(Genome g)// make a menu for a given geometry
        {
            //at the moment solely for making a pop-up menu at a certain location. Can be extended to make menu at any position

            //Let's also add a 3d plane where we can display more information:
            // calculate normal perpendicular to camera direction and up direction

            Vector3D normalVect = Vector3D.CrossProduct(new Vector3D(view1.Camera.LookDirection.X, view1.Camera.LookDirection.Y, 0), new Vector3D(0, 0, 1));
            // Example: look direction (1, 0, -1) projects to (1, 0, 0), whose cross product with
            // (0, 0, 1) is (0, -1, 0), so p1 sits 20 units along negative Y from p. A vertical
            // look direction projects to zero, and Normalize then yields NaN components.
            normalVect.Normalize();
            VisualBrush vb = new VisualBrush();
            
            StackPanel sp = new StackPanel();
            sp.Background = Brushes.White;
            Rectangle r = new Rectangle();
            r.Width = 25;
            r.Height = 25;
            r.Fill = Brushes.Red;
            r.Margin = new Thickness(2);
            sp.Children.Add(r);
            TextBlock tb = new TextBlock();
            FontSizeConverter fsc = new FontSizeConverter();
            tb.FontSize = (double)fsc.ConvertFrom("10pt");
            tb.Text = "Hello, World!";
            tb.Margin = new Thickness(2);
            sp.Children.Add(tb);
            Button b = new Button();
            b.Content = "A Button";
            b.Margin = new Thickness(2);
            sp.Children.Add(b);
            vb.Visual = sp;
            DiffuseMaterial vbMaterial = new DiffuseMaterial(vb);
            // Make 3D shapes
            MeshBuilder vbMesh = new MeshBuilder();
            double width = 20;
            double height = 30;
            Point3D p = new Point3D(g.displayPos[0], g.displayPos[1], g.displayPos[2]);
            Point3D p1 = new Point3D(g.displayPos[0] + normalVect.X * width, g.displayPos[1] + normalVect.Y * width, g.displayPos[2]);
            Point3D p2 = new Point3D(g.displayPos[0] + normalVect.X * width, g.displayPos[1] + normalVect.Y * width, g.displayPos[2] - height);
            Point3D p3 = new Point3D(g.displayPos[0], g.displayPos[1], g.displayPos[2] - height);
            // Corner p is at the genome and p1 is offset sideways; p2 and p3 are the same two
            // corners lowered by height along Z.
            vbMesh.AddQuad(p1, p, p3, p2);
            ModelUIElement3D vbModel = new ModelUIElement3D();
            GeometryModel3D vbGeom = new GeometryModel3D(vbMesh.ToMesh(), vbMaterial);
            vbModel.Model = vbGeom;





            
        }

        private void sphere3D_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only left-button presses select; other buttons fall through untouched.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ModelUIElement3D currentObject = sender as ModelUIElement3D;
                currentMenuGenome = null;
                try
                {
                    //Let's display a menu where we can edit a genome.
                    
                    sphereHit = true;
                    currentMenuGenome = GenomesForShapes[currentObject];
                    if (currentArrowGenome == null)
                    {
                        currentArrowGenome = new List<Genome>();
                    }
                    // Toggle: the first click on a sphere adds its genome and a second click
                    // removes it.
                    if (currentArrowGenome.Contains(currentMenuGenome))
                    {
                        currentArrowGenome.Remove(currentMenuGenome);
                    }
                    else
                    {
                        currentArrowGenome.Add(currentMenuGenome);
                    }
                    // Redrawn only when arrows are shown, because the selection list affects what
                    // is drawn in that mode.
                    if (mainViewModel_.ShowArrows)
                    {
                        mainViewModel_.UpdateSolutionGraphics(-2);
                    }
                    if (mainViewModel_.ZoomOnClick)
                    {
                        // Centers the camera on the genome at distance 75 with a HelixToolkit
                        // animation time of 500.
                        view1.LookAt(new Point3D(currentMenuGenome.displayPos[0], currentMenuGenome.displayPos[1], currentMenuGenome.displayPos[2]), 75, 500);
                    }
                }
                catch { }
            }
            
            
        }
        private void Menu_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Shows the sender's string form; an element passed as a non-ModelUIElement3D
                // prints as an empty prefix.
                MessageBox.Show((sender as ModelUIElement3D) + " ");

                try
                {
                }
                catch { }
            }
        }


        // For mouse over effects (objects scaling etc.)
        private void Sphere_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Direct indexer lookup with no guard, so an element missing from GenomesForShapes
            // throws here.
            ModelUIElement3D currentObject = sender as ModelUIElement3D;
            Genome currentGenome = GenomesForShapes[currentObject];
            ga.UpdateGeneticDistanceGraph(currentGenome);

            // In the multi-axis view, hovering draws an overlay tube instead of scaling the
            // element.
            if (mainViewModel_.MultiAxeViewOn)
            {
                MeshBuilder localMeshBuilder = new MeshBuilder();

                SolidColorBrush localBrush = new SolidColorBrush((System.Windows.Media.Color.FromRgb(0, 0, 0)));

                localBrush.Opacity = 0.9;
                // The tube follows the genome's MultiAxeTubePts at twice the normal line width,
                // with 5 sides, and is not closed.
                localMeshBuilder.AddTube(currentGenome.MultiAxeTubePts, ga.MultiAxeViewLineWidth*2, 5, false);
                GeometryModel3D localModel = new GeometryModel3D(localMeshBuilder.ToMesh(),
                    new DiffuseMaterial(localBrush));
                // Kept in a field so Sphere_MouseLeave can remove it. Only the most recent overlay
                // is tracked, so enter and leave must alternate.
                MultiAxeHighlightElement = new ModelUIElement3D();
                MultiAxeHighlightElement.Model = localModel;
                // Not hit-testable, so the overlay does not intercept the mouse over the element
                // beneath it.
                MultiAxeHighlightElement.IsHitTestVisible = false;
                view1.Children.Add(MultiAxeHighlightElement);
            }
            else
            {
                ScaleModelUIElement3D(currentObject, 1, 1.4);
            }

            string s="";
            // Math.Min clamps the output index, so a genome with more objectives than outputs
            // reuses the last output's name. Example: 3 objectives and 2 outputs give names 0, 1,
            // 1. With no outputs, the index is -1 and throws.
            for(int i=0; i<currentGenome._objectives.Count;i++ ){
                s += ga.Outputs[Math.Min(i, ga.Outputs.Count - 1)].givenName + ": " + currentGenome._objectives[i].value + "\n";
            }
            HoverInfo.Text = "Objectives: \n" +
                             s;
        }
        
        

        private void Sphere_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ModelUIElement3D currentObject = sender as ModelUIElement3D;
            // Null clears the genetic distance graph set on enter.
            ga.UpdateGeneticDistanceGraph(null);

            if (mainViewModel_.MultiAxeViewOn)
            {
                view1.Children.Remove(MultiAxeHighlightElement);
            }
            else
            {
                // Reverses the enter animation from 1.4 back to 1.
                ScaleModelUIElement3D(currentObject, 1.4, 1);

            }
            HoverInfo.Text = "";
        }

        private void Menu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ModelUIElement3D currentObject = sender as ModelUIElement3D;

            // Menu elements scale only outside the multi-axis view; in that view their hover does
            // nothing.
            if (!mainViewModel_.MultiAxeViewOn)
            {
                ScaleModelUIElement3D(currentObject, 1, 1.4);

            }

        }

        private void Menu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ModelUIElement3D currentObject = sender as ModelUIElement3D;

            if (!mainViewModel_.MultiAxeViewOn)
            {
                ScaleModelUIElement3D(currentObject, 1.4, 1);

            }

        }

        //animation for mouse over
        private void ScaleModelUIElement3D(ModelUIElement3D currentObject, double from, double to)
        {
            // Both branches need the element's Transform to be a Transform3DGroup; any other
            // transform leaves the element unchanged. In the multi-axis view the values animate
            // the Z offset of the group's first TranslateTransform3D instead of a scale.
            if (mainViewModel_.MultiAxeViewOn)
            {
                if (currentObject.Transform is Transform3DGroup)
                {
                    TranslateTransform3D translateTransform = null;

                    var transform3DGroup = currentObject.Transform as Transform3DGroup;
                    translateTransform = TryFindChild<TranslateTransform3D>(transform3DGroup);

                    if (translateTransform != null)
                    {
                        // The start value is explicit, so a leave that interrupts an unfinished
                        // enter restarts from 1.4 instead of from the current size.
                        var scaleAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(0.1)));

                        translateTransform.BeginAnimation(TranslateTransform3D.OffsetZProperty, scaleAnimation);
                    }

                }
            }
            else
            {
                if (currentObject.Transform is Transform3DGroup)
                {
                    ScaleTransform3D scaleTransform = null;

                    var transform3DGroup = currentObject.Transform as Transform3DGroup;
                    scaleTransform = TryFindChild<ScaleTransform3D>(transform3DGroup);

                    if (scaleTransform != null)
                    {
                        // A single 0.1 second animation is applied to X, Y and Z of the first
                        // ScaleTransform3D in the group, so the scaling stays uniform.
                        var scaleAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(0.1)));

                        scaleTransform.BeginAnimation(ScaleTransform3D.ScaleXProperty, scaleAnimation);
                        scaleTransform.BeginAnimation(ScaleTransform3D.ScaleYProperty, scaleAnimation);
                        scaleTransform.BeginAnimation(ScaleTransform3D.ScaleZProperty, scaleAnimation);
                    }
                }
            }

        }

        /// <summary>
        /// Looks only at the group's direct children, not into nested groups, and returns the first
        /// child of type T, or null if there is none.
        /// </summary>
        private T TryFindChild<T>(Transform3DGroup parent) where T : DependencyObject
        {
            foreach (var subParent in parent.Children)
                {
                    if (subParent is T)
                    {
                    return subParent as T;
                    }
                }
            return null;
        }

        // </ObjectHoverFX>
        //Camera reset
        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetCam();
        }

        public void ResetCam()
        {
            // The solutions are redrawn before the camera is replaced.
            mainViewModel_.UpdateSolutionGraphics(-2);
            

            if (ga.MultiAxeViewOn)
            {
                // Centers the orthographic camera over the columns. Example: 4 outputs and column
                // width 100 give x = 200 - 50 = 150, midway between the first column at 0 and the
                // last at 300. The height is 4 * 100 * 1.3 = 520, looking straight down to z 0
                // with Y up and a width of 450.
                Point3D center = new Point3D((ga.Outputs.Count*ga.MultiAxeViewColWidth/2)-ga.MultiAxeViewColWidth/2, 50, (ga.Outputs.Count*ga.MultiAxeViewColWidth)*1.3);//set the camera somewhat in between the first and last col
                OrthographicCamera cam = new OrthographicCamera(center, new Vector3D(0, 0, -center.Z), new Vector3D(0, 1, 0), 450);
                // The checkbox is updated to mirror the camera type chosen here.
                orthoCheckbox.IsChecked = true;
                //we need to set neat plane distance to a low value, because otherwise the yellow component becomes reddish when too far away
                cam.NearPlaneDistance = 0.000001;
                view1.Camera = cam;
                
            }
            else
            {
                // Fixed perspective view: starting at (205, 436, 156), the look vector ends at (7,
                // 40, 35), close to the origin, with Z up and a 45 degree field of view.
                Point3D center = new Point3D(205, 436, 156);
                PerspectiveCamera cam = new PerspectiveCamera(center, new Vector3D(-198, -396, -121), new Vector3D(0, 0, 1), 45);
                orthoCheckbox.IsChecked = false;
                //we need to set neat plane distance to a low value, because otherwise the yellow component becomes reddish when too far away
                cam.NearPlaneDistance = 0.0000001;
                view1.Camera = cam;
            }
            
            
        }
        //view1's mouse down event handler in the mainframe class is disabled, because the popup menu needs to disappear when we rotate / scale / etc.
        //some fields are needed.
        ModelUIElement3D MultiAxeHighlightElement;
        
        private void view1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Position relative to view1, the coordinate frame showMenu receives.
            Point p = e.GetPosition(view1);
            // Shows the menu only when this click came through a sphere whose genome was resolved.
            // The flag is cleared so the next click on empty space hides the menu again.
            if (currentMenuGenome != null && sphereHit)
            {
                if (mainViewModel_.ShowMenuOnClick)
                {
                    mainInterfaceWindow.showMenu(p.X, p.Y);

                }
                sphereHit = false;
            }
            else 
            {
                mainInterfaceWindow.hideMenu();
            }
        }

        private void GALog_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void TextBoxRefPt_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            MessageBox.Show("input");
        }

        private void SliderDataGrid_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }
        
        private void view1_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the viewport is loaded, because the camera cannot be set meaningfully
            // before view1 is in the visual tree.
            ResetCam();
            mainViewModel_.UpdateSolutionGraphics(-2);
            // Diagrams and grids are also refreshed here, so the first display reflects any state
            // ga already holds.
            mainViewModel_.updateDiagrams();
            mainViewModel_.updateGrids();
        }



        

        //checkboxes
        private void MenuItem_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
           
        }

        //connections tab
        private void tabConnections_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            

        }

        private void TabItem_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        private void RadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        private void MenuItem_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // open a octopus server where others can connect to
            SGSserverForm f = new SGSserverForm();
            // The server form is shown modelessly, owned by the interface window when that window
            // implements IWin32Window; otherwise the owner is null.
            f.Show(ga.owner_.interfaceWindow as System.Windows.Forms.IWin32Window);


            // each octopus client works like its own chat client
            LoginForm f1 = new LoginForm();
            // The login form connects, and its socket, name and endpoint are copied into the
            // client dialog.
            f1.connectAsOctopusServer();
            var dlg = new SGSClient
            {
                clientSocket = f1.clientSocket,
                strName = f1.strName,
                epServer = f1.epServer
            };
            // ShowDialog is modal, so this handler stays blocked until the client dialog closes.
            dlg.ShowDialog(ga.owner_.interfaceWindow as System.Windows.Forms.IWin32Window);
        }
        // join remote server
        private void MenuItem_Click_2(object sender, System.Windows.RoutedEventArgs e)
        {
            LoginForm f1 = new LoginForm();
            // Modeless login form for joining another server.
            f1.Show(ga.owner_.interfaceWindow as System.Windows.Forms.IWin32Window);
        }
        //make settings take effect without restart (checkboxes, etc.)
        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Redraws with -1 so changed checkbox settings take effect without a restart.
            ga.RedrawSolutions(-1);
        }
        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        

        

        private void SensitivityAnalysis_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Forwards the click to ga with no arguments.
            ga.SensitivityAnalysis();

        }

        private void ConfirmResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Dismisses the reset message through the view model reached from ga.
            ga.MainViewModel1.ResetMessageVisible = false;

        }

        private void DeleteHistoryButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ask for confirmation
            if (ga.GAActuallyEnded && ga.m_solutionsArchive_history != null && ga.m_solutionsArchive_history.Count != 0 && System.Windows.Forms.MessageBox.Show("Do you really want to delete all history?", "Delete History?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                // The archive, generation-number and hypervolume histories are cleared together,
                // so they stay the same length.
                ga.m_solutionsArchive_history.Clear();
                ga.genNo_history.Clear();
                ga.hv_history.Clear();
                // Timeline, sensitivity and timeline text are reset to 0 to match the empty
                // history.
                mainViewModel_.TimelineMax = 0;
                mainViewModel_.TimelineSliderPosition = 0;
                mainViewModel_.SensitivityTo = 0;
                mainViewModel_.TimelineText = 0;
                // set diagrams etc. to empty
                foreach (GHGA_NumParameters i in ga.Outputs)
                {
                    // Nulling the points blanks the diagrams straight away, without waiting for
                    // drawConvergenceDiagrams.
                    i.polygonPts = null;
                    i.polygonPtsFront = null;
                    i.polygonPtsScale = null;
                }
            }
        }

        private void FailedIndexLower_Click(object sender, RoutedEventArgs e)
        {
            // Lower bound: the index never drops below 0.
            if (mainViewModel_.FailedIndexRestore > 0)
            {
                mainViewModel_.FailedIndexRestore--;
                mainViewModel_.UpdateUIfields();
            }
        }

        private void FailedIndexUpper_Click(object sender, RoutedEventArgs e)
        {
            // An empty list is created when needed so that Count can be read. With no failed
            // genomes, 0 < -1 is false, so the index stays put.
            if (ga.m_failedToEvaluate == null)
            {
                ga.m_failedToEvaluate = new List<Genome>();
            }
            // Upper bound is Count - 1. UpdateUIfields runs only when the index actually changed.
            if (mainViewModel_.FailedIndexRestore < ga.m_failedToEvaluate.Count - 1)
            {
                mainViewModel_.FailedIndexRestore++;
                mainViewModel_.UpdateUIfields();
            }
        }

        private void RestoreFailed_Click(object sender, RoutedEventArgs e)
        {
            // The bound check ensures FailedIndexRestore points at an existing entry.
            if (ga.m_failedToEvaluate != null && ga.m_failedToEvaluate.Count > mainViewModel_.FailedIndexRestore)
            {
                // The single failed genome is wrapped in a one-element list before being passed to
                // ComputeObjectives with true.
                List<Genome> singleton = new List<Genome>();
                singleton.Add(ga.m_failedToEvaluate[mainViewModel_.FailedIndexRestore]);
                ga.ComputeObjectives(singleton, true);
            }
        }

        private void DeleteCurrentFailed_Click(object sender, RoutedEventArgs e)
        {
            if (ga.m_failedToEvaluate != null && ga.m_failedToEvaluate.Count > mainViewModel_.FailedIndexRestore)
            {
                ga.m_failedToEvaluate.RemoveAt(mainViewModel_.FailedIndexRestore);
                // FailedIndexMax becomes -1 when the last entry is removed, and FailedIndexRestore
                // is clamped to it, but never below 0. The Count > index check above then blocks
                // further restores and deletes.
                mainViewModel_.FailedIndexMax = ga.m_failedToEvaluate.Count - 1;
                // Example: Count 3 and index 2, then delete: Count 2, max 1, and the index becomes
                // min(1, 2) = 1.
                mainViewModel_.FailedIndexRestore = Math.Max(0, Math.Min(mainViewModel_.FailedIndexMax, mainViewModel_.FailedIndexRestore));
                mainViewModel_.UpdateUIfields();
            }
        }

        private void ConfirmRecalctViewportSolutionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the Continue button, this both hides the prompt and runs the recalculation
            // before redrawing.
            ga.MainViewModel1.RecalcViewportSolutionsMessageVisible = false;
            ga.recalcEvalPool(true, true);
            ga.RedrawSolutions(-1);
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the stop dialog on its own thread before the recalculation, the same way
                // GAStart does.
                parallelInterfaceWindow();
            }
            catch
            {
            }
            // Same call as the confirm button, but with false as the first argument.
            ga.recalcEvalPool(false, true);
            ga.RedrawSolutions(-1);
        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            // These three handlers differ only in the argument -1, 0 or 1 passed to
            // ToggleShowSolutionMeshForAll; each then redraws with -2.
            ga.ToggleShowSolutionMeshForAll(-1);
            ga.MainViewModel1.UpdateSolutionGraphics(-2);

        }

        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            ga.ToggleShowSolutionMeshForAll(0);
            ga.MainViewModel1.UpdateSolutionGraphics(-2);
        }


        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
            ga.ToggleShowSolutionMeshForAll(1);
            ga.MainViewModel1.UpdateSolutionGraphics(-2);
        }

        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            // Redraws with -1, while the other menu handlers here use -2.
            mainViewModel_.UpdateSolutionGraphics(-1);
        }

        private void MenuItem_Click_8(object sender, RoutedEventArgs e)
        {
            // Mode 1 and mode 0 pass no map and redraw afterwards.
            ga.DeleteSolutionMeshes(1, null);
            mainViewModel_.UpdateSolutionGraphics(-2);

        }

        private void MenuItem_Click_9(object sender, RoutedEventArgs e)
        {
            // Mode 2 passes GenomesForShapes and, unlike modes 0 and 1, does not redraw
            // afterwards.
            ga.DeleteSolutionMeshes(2, GenomesForShapes);
        }

        private void MenuItem_Click_10(object sender, RoutedEventArgs e)
        {
            ga.DeleteSolutionMeshes(0, null);
            mainViewModel_.UpdateSolutionGraphics(-2);
        }

        private void DeleteOutOfBoundsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ask for confirmation
                if (ga.GAActuallyEnded && ga.m_evaluationPool != null && ga.m_evaluationPool.Count != 0 && System.Windows.Forms.MessageBox.Show("Do you really want to delete all current solutions that exceed the maxima?", "Delete Out of Bounds?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    List<int> toBeDeleted = new List<int>();
                    for (int i = 0; i < ga.m_evaluationPool.Count; i++)
                    {
                        bool markForDeletion = false;
                        // The objective count comes from the first pool genome, and objective j is
                        // compared with output j. A genome is marked if any objective exceeds its
                        // output's maxVal while CheckMax is set for that output.
                        for (int j = 0; j < ga.m_evaluationPool[0]._objectives.Count; j++)
                        {
                            if (ga.m_evaluationPool[i]._objectives[j].value > ga.Outputs[j].maxVal && ga.Outputs[j].CheckMax)
                            {
                                markForDeletion = true;
                            }
                        }
                        if (markForDeletion)
                        {
                            toBeDeleted.Add(i);
                        }
                    }
                    // Indices are removed highest first so that earlier removals do not shift the
                    // ones still pending. Example: removing 1 and 3 from five items removes 3 and
                    // then 1; ascending order would remove 1 first, and index 3 would then hit the
                    // item that was originally at 4.
                    toBeDeleted.Sort();
                    toBeDeleted.Reverse();
                    foreach (int i in toBeDeleted)
                    {
                        ga.m_evaluationPool.RemoveAt(i);
                    }
                    // m_thisGeneration is replaced with a deep copy of the trimmed pool, so it
                    // does not share genome objects with the pool.
                    ga.m_thisGeneration = ga.deepCopy(ga.m_evaluationPool);
                    ga.RedrawSolutions(-1);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("Error when deleting out of bounds Solutions: \n" + ex.Message + "\nInner Exception:" + ex.InnerException + "\nStackTrace:" + ex.StackTrace); // write error to rhino prompt

            }

        }

        private void DeleteObjectiveButton_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void DeleteGeneticSimilarityObjectiveButton_Click(object sender, RoutedEventArgs e)
        {
            // ask for confirmation
            if (System.Windows.Forms.MessageBox.Show("Do you really want to delete the Parametric Similarity Goal and all solutions that have been marked preferred in their Parameter-Configuration?", "Delete Parameter-Preferences?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
            {
                ga.RemoveGeneticSimilarityGoal();
            }
        }

        private void ContinueRecalctViewportSolutionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the prompt on both the view model and ga without recalculating, the
            // counterpart to the confirm button.
            mainViewModel_.RecalcViewportSolutionsMessageVisible = false;
            ga.ScheduledRecalcViewportSolutionsMessageVisible = false;
        }

        private void MenuItem_Click_12(object sender, RoutedEventArgs e)
        {
            // The front is recalculated before the redraw, so the redraw shows the new front.
            ga.RecalcFront();
            ga.RedrawSolutions(-1);
        }

        private void MenuItem_Click_13(object sender, RoutedEventArgs e)
        {
            // The two test handlers differ only in the flag passed to TestMutation.
            ga.TestMutation(false);
        }

        private void MenuItem_Click_14(object sender, RoutedEventArgs e)
        {
            ga.TestMutation(true);
        }

        private void MenuItem_Click_15(object sender, RoutedEventArgs e)
        {
            ga.makeEvalPoolOutOfAllHistory();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        

        private void DeleteParameterDiversityObjectiveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the view-model flag is cleared here; no confirmation is asked for.
            mainViewModel_.DiversifyParameters = false;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The two export handlers differ only in the flag passed to exportHistory.
            ga.exportHistory(false);
        }

        private void ExportToFilesButton_Click(object sender, RoutedEventArgs e)
        {
            ga.exportHistory(true);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void MenuItem_Click_11(object sender, System.Windows.RoutedEventArgs e)
        {
            mainViewModel_.animateHistory();
        }

        private void MenuItem_Click_16(object sender, System.Windows.RoutedEventArgs e)
        {
            // The default factor is 5; answering yes raises it to 10 before the screenshot is
            // taken, with empty strings for the other two arguments.
            int resFactor = 5;
            if (System.Windows.MessageBox.Show("Increase Resolution Factor from 5 to 10?", "HiRes", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                resFactor = 10;
            }
            mainViewModel_.takeHiResScreenShot(resFactor, "", "");
        }

        private void MenuItem_Click_17(object sender, System.Windows.RoutedEventArgs e)
        {
            mainViewModel_.AnimateViewportTurntable(0.063, 0, 100);
        }
    }
}
