/*
 * Holds one numeric parameter's settings for display and bookkeeping, with WPF change
 * notifications through INotifyPropertyChanged. Most setters do nothing when the new value equals
 * the stored one. Otherwise they raise PropertyChanged and, for settings that affect drawing, ask
 * the shared ga object to refresh, either with RedrawSolutions or with UpdateSolutionGraphics on
 * its MainViewModel1. The constructor must assign ga before any such setter runs, because the
 * setters reach through it. The three point collections are screen-space display data and are left
 * out of serialization.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

using Rhino;
using Rhino.Geometry;


using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GalapagosComponents;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Marked for binary serialization. Every field not tagged NonSerialized is written with the
    /// object, including the ga reference.
    /// </summary>
    [Serializable]
    public class GHGA_NumParameters : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Shared owner that every change-aware setter below calls into, so it must be non-null
        /// before those setters run with a new value.
        /// </summary>
        public GA ga;

        /// <summary>
        /// Unique key associated to each GHGA_NumParam.
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Unique, Original Name of the component. It cannot be changed by the user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Global setting, User decided that all bindings with this GHGA_NumParam are forced to have a minimum diversity
        /// </summary>
        public bool ForceDiversity { get; set; }

        /// <summary>
        /// Index of the list
        ///</summary>
        public int ListIndex { get; set; }

        public string CanvasName { get; set; }

        /// <summary>
        /// Defaults to false, so maxVal changes trigger no redraw until this is switched on.
        /// </summary>
        private bool m_CheckMax;
        /// <summary>
        /// Global setting (Max_Diversity / No_Max_Diversity)
        /// </summary>
        public bool CheckMax
        {
            get { return m_CheckMax; }
            set
            {
                // Notifies before redrawing; Modify does the reverse.
                if (m_CheckMax != value)
                {
                    m_CheckMax = value;
                    RaisePropertyChanged("CheckMax");
                    ga.RedrawSolutions(-1);
                }
            }
        }

        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        private double m_maxVal;

        /// <summary>
        /// Global Setting (maxVal, also defined per Binding)
        /// </summary>
        public double maxVal
        {
            get { return m_maxVal; }
            set
            {
                if (m_maxVal != value)
                {
                    m_maxVal = value;
                    RaisePropertyChanged("maxVal");
                    // The redraw is skipped while CheckMax is false, since the global bound is
                    // then not in use. The new value is still stored and notified.
                    if (CheckMax)
                    {
                        ga.RedrawSolutions(-1);
                    }
                }
            }
        }

        /// <summary>
        /// the points of the polygon drawn to represent the value bounds. Note that they are in screen coordinate system, not in the original one !
        /// /!\ Never use them for any calculation !!
        /// </summary>
        [NonSerialized]
        private PointCollection m_polygonPts;
        /// <summary>
        /// Bound in the view. The value is lost on serialization and is null after deserialization
        /// until the view sets it again.
        /// </summary>
        public PointCollection polygonPts
        {
            get { return m_polygonPts; }
            set
            {
                // The setter only fires when a different collection is assigned, so changing the
                // points inside the existing instance raises no notification.
                if (m_polygonPts != value)
                {
                    m_polygonPts = value;
                    RaisePropertyChanged("polygonPts");
                }
            }
        }

        /// <summary>
        /// Like polygonPts, this is view-only data that is not serialized.
        /// </summary>
        [NonSerialized]
        private PointCollection m_polygonPtsFront;
        public PointCollection polygonPtsFront
        {
            get { return m_polygonPtsFront; }
            set
            {
                if (m_polygonPtsFront != value)
                {
                    m_polygonPtsFront = value;
                    RaisePropertyChanged("polygonPtsFront");
                }
            }
        }

        /// <summary>
        /// the point of the displayed scale on which the values having this NumParameter are projected
        /// </summary>
        [NonSerialized]
        private PointCollection m_polygonPtsScale;
        /// <summary>
        /// Like polygonPts, this is view-only data that is not serialized.
        /// </summary>
        public PointCollection polygonPtsScale 
        {   get { return m_polygonPtsScale; }
            set
            {
                if (m_polygonPtsScale != value)
                {
                    m_polygonPtsScale = value;
                    RaisePropertyChanged("polygonPtsScale");
                }
            }
        }


        private string m_givenName;
        /// <summary>
        /// User defined name ( displayed in view )
        /// </summary>
        public string givenName {
            get
            {
                // Falls back to Name when no user name is set; for example, with m_givenName ""
                // and Name "Area", this returns "Area". It needs m_givenName to be non-null, which
                // the constructor ensures.
                if (m_givenName.Length == 0) { return Name; }
                else { return m_givenName; }
            }
            set
            {
                if (m_givenName != value)
                {
                    m_givenName = value;
                    RaisePropertyChanged("givenName");
                    // The graphics update is skipped while the view model does not exist yet.
                    if (ga.MainViewModel1 != null)
                    {
                        ga.MainViewModel1.UpdateSolutionGraphics(-2);
                    }
                }
            }
        }
        public ObjectiveType objType { get; set; }

        public bool geneticSimilarityGoal
        {
            get { return objType == ObjectiveType.GeneticSimilarity; }
        }
        public bool geneticDiversityGoal
        {
            get { return objType == ObjectiveType.GeneticDiversity; }
        }
        /// <summary>
        /// False for the two genetic objective types and true for every other ObjectiveType,
        /// including the default GH.
        /// </summary>
        public bool isValidForBounding
        {
            get
            {
                if (geneticSimilarityGoal || geneticDiversityGoal) { return false; }
                else return true;
            }
        }

        private bool m_modify;
        public bool Modify
        {
            get { return m_modify; }
            set
            {
                if (m_modify != value)
                {
                    m_modify = value;
                    // Redraws before notifying, which is the opposite order to CheckMax.
                    ga.RedrawSolutions(-1);
                    RaisePropertyChanged("Modify");
                }
            }
        }

        // determines whether this GHGA_NumParameter is displayed on each of the 5 radii in ScatterMatrix views
        public bool m_showOnAxe1;
        /// <summary>
        /// Public fields let callers set visibility without the setter's notification and refresh.
        /// </summary>
        public bool m_showOnAxe2;
        public bool m_showOnAxe3;
        public bool m_showOnAxe4;
        public bool m_showOnAxe5;
        public bool ShowOnAxe1
        {
            get { return m_showOnAxe1; }
            set
            {
                if (m_showOnAxe1 != value)
                {
                    m_showOnAxe1 = value;
                    RaisePropertyChanged("ShowOnAxe1");
                    // The same pattern applies to all five axes: the refresh reaches
                    // ga.MainViewModel1 directly, so that view model must exist whenever a
                    // ShowOnAxe value changes.
                    ga.MainViewModel1.UpdateSolutionGraphics(-2);
                }
            }
        }
        public bool ShowOnAxe2
        {
            get { return m_showOnAxe2; }
            set
            {
                if (m_showOnAxe2 != value)
                {
                    m_showOnAxe2 = value;
                    RaisePropertyChanged("ShowOnAxe2");
                    ga.MainViewModel1.UpdateSolutionGraphics(-2);
                }
            }
        }
        public bool ShowOnAxe3
        {
            get { return m_showOnAxe3; }
            set
            {
                if (m_showOnAxe3 != value)
                {
                    m_showOnAxe3 = value;
                    RaisePropertyChanged("ShowOnAxe3");
                    ga.MainViewModel1.UpdateSolutionGraphics(-2);
                }
            }
        }
        public bool ShowOnAxe4
        {
            get { return m_showOnAxe4; }
            set
            {
                if (m_showOnAxe4 != value)
                {
                    m_showOnAxe4 = value;
                    RaisePropertyChanged("ShowOnAxe4");
                    ga.MainViewModel1.UpdateSolutionGraphics(-2);
                }
            }
        }
        public bool ShowOnAxe5
        {
            get { return m_showOnAxe5; }
            set
            {
                if (m_showOnAxe5 != value)
                {
                    m_showOnAxe5 = value;
                    RaisePropertyChanged("ShowOnAxe5");
                    ga.MainViewModel1.UpdateSolutionGraphics(-2);
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GHGA_NumParameters(Guid id, string name, int listInd, GA ga_)
        {
            ga = ga_;
            ID = id;
            ListIndex = listInd;
            Name = name;

            // The backing field is filled first so that the givenName getter never reads a null
            // string.
            m_givenName = "";
            // Because the value equals m_givenName, this setter call raises no event and triggers
            // no redraw.
            givenName = ""; // default value

            // Written to the field directly, because the Modify setter would otherwise redraw
            // during construction.
            m_modify = true;
            ForceDiversity = false;
            objType = ObjectiveType.GH;
        }

        /// <summary>
        /// Subscribers are kept out of serialization. After deserialization the event is null,
        /// which RaisePropertyChanged allows for.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string property)
        {
            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
