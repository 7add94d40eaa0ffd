/*
 * Shows a grid of 3D viewports with one tile per solution whose phenotype holds Grasshopper
 * meshes, and lets the user mark solutions by clicking on them. AddSolutions keeps only the inputs
 * that contain a mesh and stores them in currentListOfObjects. updateMatrix then runs
 * CreateViewportMatrix, which builds one HelixViewport3D per object in row-major order, and then
 * InsertSolutions, which merges, centres and scales each object's meshes, puts them in the
 * matching tile and maps each tile back to its object. Left clicks, short right clicks and double
 * clicks change the two selection lists or toggle a full-screen view. Changing the settings
 * rebuilds the whole grid, so vpMatrix, objectsForViewports and currentListOfObjects must always
 * describe the same layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Octopus.Explicit;
using Rhino;
using Rhino.Geometry;
using SharpNeatLib.NeatGenome;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Types.Transforms;

namespace Octopus.Viewer
{
    /// <summary>
    /// Interaction logic for ViewerUC.xaml
    /// </summary>
    public partial class ViewerUC : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rows of viewports in grid order. The last row can be shorter than ColumnCount because
        /// cells past the last object get no viewport.
        /// </summary>
        private List<List<HelixViewport3D>> vpMatrix;
        private Grid matrixGrid;

        /// <summary>
        /// Maps each tile back to its solution object for the click handlers. It is replaced by an
        /// empty map on every rebuild and filled only by InsertSolutions.
        /// </summary>
        private Dictionary<HelixViewport3D, object> objectsForViewports;

        /// <summary>
        /// These hold the solution objects, not viewports, so they outlast a rebuild.
        /// InsertSolutions redraws the final-pick and plain-selection borders from them.
        /// </summary>
        public List<object> selection;
        public List<object> selectionFinal;

        /// <summary>
        /// Timed from right-button down to up so a short click can be told apart from a held press.
        /// </summary>
        private Stopwatch RBDownSW;

        //- used for remembering transition from and toggle between fullscreen and matrix mode
        private int maximizedVpOriginalCol;
        private int maximizedVpOriginalRow;
        private bool maximized;

        //- current list of objects which is being visualized
        private List<object> currentListOfObjects;

        //- VW UI elements
        private int columnCount;
        private int rowCount;
        private int rowHeight;
        private double opacity;
        private bool oneCamForAll;
        private PerspectiveCamera commonPerspCam;

        /// <summary>
        /// The four setting values from stateObj are written straight to the fields. This skips the
        /// property clamps and the rebuild, which could not run anyway because no solutions have
        /// been added yet.
        /// </summary>
        public ViewerUC(State stateObj)
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }

            DataContext = this;
            selection = new List<object>();
            selectionFinal = new List<object>();
            columnCount = stateObj.int1;
            rowHeight = stateObj.int2;
            opacity = stateObj.double1;
            oneCamForAll = stateObj.bool1;

        }

        /// <summary>
        /// Needs currentListOfObjects to be set. For example, 7 objects with 5 columns give
        /// ceil(7/5) = 2 rows: five tiles in row 0 and two in row 1.
        /// </summary>
        public void CreateViewportMatrix()
        {
            try{

            //- calc row count and build dict that holds reference for vp to object.
            rowCount = (int)Math.Ceiling((double)currentListOfObjects.Count / (double)ColumnCount);

            // A fresh map means InsertSolutions can add every tile once without hitting duplicate
            // keys. It also means it must run after every call to this method.
            objectsForViewports = new Dictionary<HelixViewport3D, object>();

            //- init viewport grid
            matrixGrid = new Grid();


            //- build and insert column defs and row defs
            var columnDefinitions = new List<ColumnDefinition>();
            var rowDefinitions = new List<RowDefinition>();

            for (int i = 0; i < rowCount; i++)
            {
                rowDefinitions.Add(new RowDefinition());
                // Rows have a fixed pixel height, while the columns keep the default sizing and
                // share the available width.
                rowDefinitions[i].Height = new GridLength(rowHeight);
                matrixGrid.RowDefinitions.Add(rowDefinitions[i]);
            }
            for (int i = 0; i < ColumnCount; i++)
            {
                columnDefinitions.Add(new ColumnDefinition());
                matrixGrid.ColumnDefinitions.Add(columnDefinitions[i]);
            }


            //- loop row count and column count to build grid: Add vp per row and column per cell. Remember current tile.

            int objectIndex = 0;

            vpMatrix = new List<List<HelixViewport3D>>();

            matrixGrid.Children.Clear();
            // Clearing the container drops the previous grid and its tiles, so old viewports are
            // not kept.
            MatrixContainerGrid.Children.Clear();


            for (int r = 0; r < rowCount; r++)
            {
                var handleRowListToBuildVpPerCol = new List<HelixViewport3D>();

                for (int c = 0; c < ColumnCount; c++)
                {
                    // Cells past the last object stay empty. objectIndex still advances, so the
                    // row list's index c matches the column only because the earlier cells of the
                    // row were filled.
                    if (objectIndex < currentListOfObjects.Count)
                    {
                        var CurrentTile = new HelixViewport3D();

                        CurrentTile.Name = "VP" + r + "_" + c;

                        // add some lights which work better for CAD models
                        CurrentTile.Children.Add(new DefaultLights());

                        handleRowListToBuildVpPerCol.Add(CurrentTile);

                        //- position tile in place, incrementing index keeps track.
                        Grid.SetRow(handleRowListToBuildVpPerCol[c], r);
                        Grid.SetRowSpan(handleRowListToBuildVpPerCol[c], 1);
                        Grid.SetColumn(handleRowListToBuildVpPerCol[c], c);
                        Grid.SetColumnSpan(handleRowListToBuildVpPerCol[c], 1);
                        matrixGrid.Children.Add(handleRowListToBuildVpPerCol[c]);

                        //- add ev handlers
                        CurrentTile.MouseDoubleClick += OnVpDblClick;
                        CurrentTile.MouseLeftButtonDown += OnVpClick;
                        // Preview events reach these handlers before the viewport's own mouse
                        // handling runs.
                        CurrentTile.PreviewMouseRightButtonDown += OnRBDown;
                        CurrentTile.PreviewMouseRightButtonUp += OnRBUp;

                        //- init props and settings
                        CurrentTile.ShowViewCube = true;
                        CurrentTile.CoordinateSystemHeight = 45;
                        CurrentTile.CoordinateSystemWidth = 45;
                        CurrentTile.ViewCubeHeight = 30;
                        CurrentTile.ViewCubeWidth = 30;
                        CurrentTile.CoordinateSystemLabelForeground = Brushes.White;

                        CurrentTile.Margin = new Thickness(1.0);
                        // An inertia factor of 0 stops the camera as soon as the mouse stops.
                        CurrentTile.CameraInertiaFactor = 0;
                        CurrentTile.ZoomSensitivity = 3;
                    }

                    objectIndex++;

                }


                vpMatrix.Add(handleRowListToBuildVpPerCol); // add row to row list. so that the cols inside that row can be seen as bound to the row


            }

            //- wrap into grid and add to canvas
            MatrixContainerGrid.Children.Add(matrixGrid);

            //- apply the camera mode to the new viewports
            RaisePropertyChanged("OneCamForAll");
            // Both camera modes read the tiles in vpMatrix, so vpMatrix[0][0] must exist.
            // AddSolutions makes sure there is at least one object before it rebuilds.
            if (oneCamForAll)
            {
                syncPerspCamsWithFirstVP();
            }
            else
            {
                makeVPCamsAsync();
            }


            maximized = false;
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }

        }

        /// <summary>
        /// A 2-pixel border marks a plain selection. selectVPforFinal uses 6 pixels so a final pick
        /// stands out and wins over a plain one.
        /// </summary>
        private void selectVP(HelixViewport3D VP)
        {
            try
            {
                VP.BorderThickness = new Thickness(2);
                VP.BorderBrush = Brushes.Black;
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }
        }

        private void selectVPforFinal(HelixViewport3D VP)
        {
            VP.BorderThickness = new Thickness(6);
            VP.BorderBrush = Brushes.Black;
        }

        private void OnRBDown(object sender, MouseButtonEventArgs e)
        {
            RBDownSW = new Stopwatch();
            RBDownSW.Start();
        }

        private void OnRBUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A press held longer than 100 ms, for example a right-button drag, is ignored
                // here and does not change the selection.
                if (RBDownSW.ElapsedMilliseconds > 100)
                {
                    RBDownSW.Stop();
                    return;
                }
                if (maximized)
                {
                    return;
                }
                var viewport = (HelixViewport3D)sender;

                object o;
                // If the tile is not mapped, o stays null and null is what gets toggled in the
                // lists.
                objectsForViewports.TryGetValue(viewport, out o);

                // Taking a solution out of the final picks also drops it from the plain selection
                // and clears the border. Adding a final pick leaves the plain selection as it is.
                if (selectionFinal.Contains(o))
                {
                    selectionFinal.Remove(o);

                    if (selection.Contains(o))
                    {
                        selection.Remove(o);
                        viewport.BorderThickness = new Thickness(0);
                    }
                    else
                    {
                        viewport.BorderThickness = new Thickness(0);
                    }
                }
                else
                {
                    selectionFinal.Add(o);

                    selectVPforFinal(viewport);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Toggles the plain selection for the tile's object. The border is only changed when the
        /// object is not a final pick, so the thicker final border is never overwritten.
        /// </summary>
        private void OnVpClick(object sender, MouseButtonEventArgs e)
        {
            if (maximized)
            {
                return;
            }
            var viewport = (HelixViewport3D)sender;

            object o;
            objectsForViewports.TryGetValue(viewport, out o);

            if(selection.Contains(o))
            {
                selection.Remove(o);
                if (!selectionFinal.Contains(o))
                {
                    viewport.BorderThickness = new Thickness(0);
                }
                return;
            }

            selection.Add(o);

            if (!selectionFinal.Contains(o))
            {
                selectVP(viewport);
            }
        }

        private void OnVpDblClick(object sender, MouseButtonEventArgs e)
        {
            var viewport = (HelixViewport3D)sender;

            //- if you have a viewport in the grid and want to maximize it
            try
            {

                if (!maximized)
                {

                    // The grid cell is stored so that the second double-click can put the tile
                    // back in the same place.
                    maximizedVpOriginalCol = Grid.GetColumn(viewport);     //- gets column position
                    maximizedVpOriginalRow = Grid.GetRow(viewport);        //- gets row position
                    // A WPF element can have only one parent, so the tile is removed from the
                    // matrix before it is added to the full-screen grid.
                    matrixGrid.Children.Remove(viewport);               //- remove viewport from current grid
                    FullscreenContainerGrid.Children.Add(viewport); //- add viewport to fullscreen grid
                    FullscreenContainerGrid.Visibility = Visibility.Visible; //- show grid


                    viewport.BorderThickness = new Thickness(0);
                    maximized = true;
                }
                else
                {

                    // In this branch the sender is the tile that was maximized, because that is
                    // the only tile visible while full screen is on.
                    FullscreenContainerGrid.Children.Remove(viewport);              //- remove viewport from current grid
                    matrixGrid.Children.Add(viewport);                          //- add viewport to matrix grid

                    Grid.SetColumn(viewport, maximizedVpOriginalCol);                     //- sets last column coord again (sets -> changes -> redraws)
                    Grid.SetRow(viewport, maximizedVpOriginalRow);                        //- sets last colrow coord again (sets -> changes -> redraws)

                    FullscreenContainerGrid.Children.Clear();
                    FullscreenContainerGrid.Visibility = Visibility.Hidden; //- hides grid

                    maximized = false;
                }
            }

            //- if there was some error in maximizing - refresh the whole matrix
            catch
            {
                // A full rebuild puts every tile back into the matrix and sets maximized to false
                // again.
                updateMatrix();
            }

        }


        #region PUBLIC INTERFACE

        //- notifier
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string property)
        {
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Turns the stored objects into visuals and walks vpMatrix in the same row-major order
        /// that CreateViewportMatrix used. This works only while ColumnCount and
        /// currentListOfObjects are unchanged since the grid was built.
        /// </summary>
        public void InsertSolutions()
        {
            try
            {
                Mesh[] currentSolR = getMeshesFromSolutions(currentListOfObjects);
                var   currentSol = getVisual3dFromRhinoMeshes(currentSolR);

                var rowIndex = 0;
                var colIndex = 0;

                int objectIndex = 0;

                foreach (ModelVisual3D mv3d in currentSol)
                {
                    vpMatrix[rowIndex][colIndex].Children.Add(mv3d);

                    // A duration of 0 fits the camera to the mesh at once, with no animation.
                    vpMatrix[rowIndex][colIndex].ZoomExtents(0); // needs to be called after viewport is part of scene

                    // The borders are redrawn from the selection lists because those lists hold
                    // solution objects, not viewports, so they survive the rebuild.
                    if(selectionFinal.Contains(currentListOfObjects[objectIndex]))
                    {
                        selectVPforFinal(vpMatrix[rowIndex][colIndex]);
                    }
                    else if(selection.Contains(currentListOfObjects[objectIndex]))
                    {
                        selectVP(vpMatrix[rowIndex][colIndex]);
                    }

                    objectsForViewports.Add(vpMatrix[rowIndex][colIndex], currentListOfObjects[objectIndex]);

                    // Wraps to the next row after the last column. With 5 columns, colIndex 4 sets
                    // rowIndex to 1 and colIndex to -1, and the increment below then makes it 0.
                    if (colIndex == ColumnCount - 1)
                    {
                        rowIndex++;
                        colIndex = -1;
                    }

                    colIndex++;
                    objectIndex++;
                }
            }
            catch(Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }
        }

        /// <summary>
        /// Returns how many inputs have at least one mesh. It returns 0 when there are none or when
        /// an error occurs, and in those cases the current grid is left unchanged.
        /// </summary>
        public int AddSolutions(List<object> InputList)
        {
            try
            {
                // - if nothing is set - set default
                if (columnCount == 0)
                {
                    columnCount = 5;
                }
                if (rowHeight == 0)
                {
                    rowHeight = 150;
                }


                //- check all solutions in inputlist => only draw those w/ Genome.phenotype that is actually a mesh.
                var checkList = checkSolutionsForMeshContainment(InputList);

                int count = 0;
                foreach (bool b in checkList)
                {
                    if (b)
                    {
                        count++;
                    }
                }

                // Returning early keeps the previous objects and grid, so an input with no mesh
                // never empties the viewer.
                if (count < 1)
                {
                    return count;
                }


                //- make visualizationlist of those solutions who passed the meshcontainment check
                currentListOfObjects = new List<object>();

                // The order of the input is kept, so tile order follows the order of the list that
                // was passed in.
                for (int i = 0; i < checkList.Length; i++)
                {
                    if (checkList[i])
                    {
                        currentListOfObjects.Add(InputList[i]);
                    }
                }

                if (currentListOfObjects.Count < 1)
                {
                    return currentListOfObjects.Count;
                }


                updateMatrix();
                return count;

            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }
            return 0;

        }

        /// <summary>
        /// The order matters: CreateViewportMatrix makes the tiles and the empty map, and
        /// InsertSolutions fills both.
        /// </summary>
        public void updateMatrix()
        {
            CreateViewportMatrix();
            InsertSolutions();
        }

        public int ColumnCount
        {
            get
            {
                return columnCount;
            }
            set
            {
                if (columnCount != value)
                {
                    // The value is compared before it is clamped, then kept within 1 to 10.
                    // Setting 12 when the value is already 10 gives 10 again but still rebuilds
                    // the grid.
                    columnCount = Math.Min(10, Math.Max(value, 1));
                    RaisePropertyChanged("ColumnCount");
                    updateMatrix();
                }
            }
        }

        public int RowHeight
        {
            get
            {
                return rowHeight;
            }
            set
            {
                if (rowHeight != value)
                {
                    // Kept within 10 to 500. There is no rebuild here, so the new height shows
                    // only at the next rebuild.
                    rowHeight = Math.Min(500, Math.Max(value, 10));
                    RaisePropertyChanged("RowHeight");
                }
            }
        }


        /// <summary>
        /// Opacity is built into each mesh's material when it is converted, so a change has to
        /// rebuild the grid to show up.
        /// </summary>
        public double OpacitySetting
        {
            get
            {
                return opacity;
            }
            set
            {
                if (opacity != value)
                {
                    opacity = value;
                    RaisePropertyChanged("OpacitySetting");
                    updateMatrix();
                }
            }
        }

        #endregion


        public void Addmv3d(OctoSolution OS, Mesh m)
        {
        }

        /// <summary>
        /// Marks an input true when its phenotype has at least one item that casts to GH_Mesh. For
        /// example, a phenotype of [GH_Mesh, GH_Point] gives true. Inputs that are neither
        /// OctoSolution nor NeatGenome keep an empty list and give false.
        /// </summary>
        public bool[] checkSolutionsForMeshContainment(List<object> InputList)
        {
            var retval = new bool[InputList.Count];
            for (int i = 0; i < InputList.Count; i++)
            {
                var currentSol = new List<object>();
                if (InputList[i] is OctoSolution)
                {
                    currentSol = (InputList[i] as OctoSolution).Phenotype;
                }
                if (InputList[i] is NeatGenome)
                {
                    currentSol = (InputList[i] as NeatGenome).Phenotype;
                }
                bool currentSolc = false;

                foreach (object o in currentSol)
                {
                    Mesh m = new Mesh();
                    try
                    {
                        // A failed cast throws and is swallowed, so items that are not meshes just
                        // leave the flag unchanged.
                        m = ((GH_Mesh)o).Value;
                        currentSolc = true;
                    }
                    catch
                    {
                    }
                }
                retval[i] = currentSolc;
            }
            return retval;
        }

        /// <summary>
        /// Gives one merged, normalized mesh per input at the same index, so entry i matches
        /// currentListOfObjects[i]. An input with no mesh gives an empty mesh.
        /// </summary>
        public Mesh[] getMeshesFromSolutions(List<object> InputList)
        {
            var retval = new Mesh[InputList.Count];
            try
            {
                for (int i = 0; i < InputList.Count; i++)
                {
                    var currentSol = new List<object>(); // this acts like the temporary/dummie list to add the current list too
                    if (InputList[i] is OctoSolution)
                    {
                        currentSol = (InputList[i] as OctoSolution).Phenotype;
                    }
                    if (InputList[i] is NeatGenome)
                    {
                        currentSol = (InputList[i] as NeatGenome).Phenotype;
                    }
                    Mesh allmesh = new Mesh();
                    bool currentSolff = false;
                    foreach (object o in currentSol)
                    {
                        Mesh m = new Mesh();
                        try
                        {
                            // If the cast fails, m stays the empty mesh made above, so appending
                            // it adds no geometry.
                            m = ((GH_Mesh)o).Value;
                            currentSolff = true;
                        }
                        catch
                        {
                        }

                        // The conversion to triangles below reads only corners A, B and C, and a
                        // WPF MeshGeometry3D holds only triangles, so quads are split here first.
                        m.Faces.ConvertQuadsToTriangles();
                        allmesh.Append(m);
                    }

                    if (currentSolff)
                    {
                        // Each merged mesh is moved so its bounding-box centre is at the origin,
                        // then scaled so the longest box edge is 6.5. For example, a 20×10×5 box
                        // gives f = 6.5/20 = 0.325 and becomes 6.5×3.25×1.625. Each solution is
                        // scaled on its own, so sizes cannot be compared between tiles.
                        var bb = allmesh.GetBoundingBox(false);
                        Line[] edges = bb.GetEdges();
                        var lrange = double.MinValue;
                        foreach (Line l in edges)
                        {
                            lrange = Math.Max(lrange, l.Length);
                        }

                        var f = 6.5/lrange;

                        // move the mesh to the center of the viewport
                        var translation = new Translation(new Vector3d(-bb.Center));
                        // The mesh is moved before it is scaled because Scale works about the
                        // origin. Doing it the other way round would also scale the offset from
                        // the centre.
                        allmesh.Transform(translation.ToMatrix());
                        allmesh.Scale(f);
                    }

                    retval[i] = allmesh;
                }
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: "       + exc.Message);
                RhinoApp.WriteLine("Error: "       + exc.InnerException);
                RhinoApp.WriteLine("Error: "       + exc.StackTrace);
            }

            return retval;
        }

        /// <summary>
        /// Copies Rhino vertices and triangle corners into WPF collections. Face indices stay valid
        /// because the vertex order is kept.
        /// </summary>
        public ModelVisual3D[] getVisual3dFromRhinoMeshes(Mesh[] OSm)
        {
            var retList = new ModelVisual3D[OSm.Length];
            for (int i = 0; i < OSm.Length; i++)
            {
                Point3DCollection logmeshptc = new Point3DCollection();
                Int32Collection  logmeshtric = new Int32Collection();

                var v = OSm[i].Vertices;
                foreach (MeshFace f in OSm[i].Faces)
                {
                    logmeshtric.Add(f.A);
                    logmeshtric.Add(f.B);
                    logmeshtric.Add(f.C);
                }
                foreach (Point3f ptf in v)
                {
                    Point3d pt = ptf;
                    logmeshptc.Add(new Point3D(pt.X, pt.Y, pt.Z));
                }

                var logmesh = new MeshGeometry3D
                {
                    Positions = logmeshptc,
                    TriangleIndices = logmeshtric
                };
                // One grey material with the current opacity is used for both front and back
                // faces, so the mesh is also drawn when seen from behind or from inside.
                var currentMaterial = new DiffuseMaterial(
                                                          new SolidColorBrush(Color.FromRgb(100, 100, 100)) {Opacity = opacity});

                var geomModel = new GeometryModel3D
                {
                    Geometry = logmesh,
                    Material = currentMaterial,
                    BackMaterial = currentMaterial
                };
                var mv3d = new ModelVisual3D
                {
                    Content = geomModel
                };

                retList[i] = mv3d;
            }

            return retList;
        }

        /// <summary>
        /// These buttons write the fields directly. The count going down stops at 1, but the count
        /// going up and the row height going up have no upper limit, unlike the property setters.
        /// All four buttons rebuild the grid.
        /// </summary>
        private void colCountDown_Click(object sender, RoutedEventArgs e)
        {
            columnCount = Math.Max(1, columnCount - 1);
            RaisePropertyChanged("ColumnCount");
            updateMatrix();
        }

        private void colCountUp_Click(object sender, RoutedEventArgs e)
        {
            columnCount++;
            RaisePropertyChanged("ColumnCount");
            updateMatrix();
        }

        private void rowHeightDown_Click(object sender, RoutedEventArgs e)
        {
            rowHeight = Math.Max(10, rowHeight - 10);
            RaisePropertyChanged("RowHeight");
            updateMatrix();
        }

        private void rowHeightUp_Click(object sender, RoutedEventArgs e)
        {
            rowHeight += 10;
            RaisePropertyChanged("RowHeight");
            updateMatrix();
        }

        /// <summary>
        /// Gives every tile the first tile's camera object, so moving any tile moves them all.
        /// Unlike syncPerspCamsWithFirstVP, it does not store that camera in commonPerspCam.
        /// </summary>
        private void syncCamsWithFirstVP_Click(object sender, RoutedEventArgs e)
        {
            var perspCam = vpMatrix[0][0].Camera as PerspectiveCamera;

            foreach (List<HelixViewport3D> l in vpMatrix)
            {
                foreach (HelixViewport3D vp in l)
                {
                    vp.Camera = perspCam;
                }
            }
        }



        /// <summary>
        /// Shares a single camera instance across all tiles and keeps it in commonPerspCam. Needs
        /// at least one tile.
        /// </summary>
        public void syncPerspCamsWithFirstVP()
        {
            commonPerspCam = vpMatrix[0][0].Camera as PerspectiveCamera;

            foreach (List<HelixViewport3D> l in vpMatrix)
            {
                foreach (HelixViewport3D vp in l)
                {
                    vp.Camera = commonPerspCam;
                }
            }
        }
        /// <summary>
        /// Gives each tile a clone of its current camera, so tiles that were sharing a camera keep
        /// the same view but can now be moved one by one.
        /// </summary>
        public void makeVPCamsAsync()
        {
            foreach (List<HelixViewport3D> l in vpMatrix)
            {
                foreach (HelixViewport3D vp in l)
                {
                    var newCam = (PerspectiveCamera)vp.Camera.Clone();
                    vp.Camera = newCam;
                }
            }
        }

        public bool OneCamForAll
        {
            //- gets state 
            get
            {
                return oneCamForAll;
            }

            //- sets state
            set
            {
                // The new camera mode is applied at once to the existing tiles, and it is applied
                // again after every rebuild in CreateViewportMatrix.
                if (oneCamForAll != value)
                {
                    oneCamForAll = value;
                    RaisePropertyChanged("OneCamForAll");

                    //- executes the method according to state

                    if (value)
                    {
                        syncPerspCamsWithFirstVP();
                    }
                    else
                    {
                        makeVPCamsAsync();
                    }
                }
            }
        }

    }
}
