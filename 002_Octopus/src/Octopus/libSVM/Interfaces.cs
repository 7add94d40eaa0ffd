namespace Octopus.libSVM
{
    internal interface IQMatrix
    {
        float[] GetQ(int column, int len);
        float[] GetQD();
        void SwapIndex(int i, int j);
    }

    // IRangeTransform stands again in Scaling.cs, the copy that is built; this one stays out of the build.
#if IRANGETRANSFORM_IN_INTERFACES
    public interface IRangeTransform
    {
        /// <summary>
        /// The index selects which feature's range applies to the input.
        /// </summary>
        double Transform(double input, int index);
        Node[] Transform(Node[] input);
    }
#endif

    /// <summary>
    /// Values are explicit, so integer casts stay fixed. PRECOMPUTED means inputs are already
    /// kernel values rather than feature vectors.
    /// </summary>
    public enum KernelType
    {
        LINEAR = 0,
        POLY = 1,
        RBF = 2,
        SIGMOID = 3,
        PRECOMPUTED = 4
    }

    public enum SvmType
    {
        C_SVC = 0,
        NU_SVC = 1,
        ONE_CLASS = 2,
        EPSILON_SVR = 3,
        NU_SVR = 4
    }
}
