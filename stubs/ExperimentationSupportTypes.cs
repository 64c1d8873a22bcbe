// Stand-in for the simulator host's ExperimentationSupportTypes library: variable descriptors
// and the scalings from internal to physical values. Not the host's own library.
namespace torneTec.Veos.Common.Libraries.ExperimentationSupportTypes
{
    using System;
    using System.Collections.Generic;

    using torneTec.Veos.Common.Libraries.VeosTypes;

    /// <summary>
    /// The host's description of a simulator variable.
    /// </summary>
    [Serializable]
    public class VariableDescriptor
    {
    }

    public interface IExtendedVariableDescriptor
    {
        BaseType BaseType { get; set; }

        /// <summary>
        /// Gets the size in bytes of one value of the base type.
        /// </summary>
        int BaseTypeSize { get; }

        string Description { get; set; }

        string TargetSymbolName { get; set; }

        string DisplayName { get; set; }

        string ElementPath { get; set; }

        string UnitString { get; set; }

        DataUnit Unit { get; set; }

        IScaling Scaling { get; set; }
    }

    [Serializable]
    public class ExtendedVariableDescriptor : IExtendedVariableDescriptor
    {
        /// <summary>
        /// Extends the host's descriptor; this stand-in keeps only the extended properties.
        /// </summary>
        public ExtendedVariableDescriptor(VariableDescriptor variableDescriptor)
        {
        }

        public BaseType BaseType { get; set; }

        public int BaseTypeSize
        {
            get
            {
                switch (BaseType)
                {
                    case BaseType.Int16:
                    case BaseType.UInt16:
                        return 2;
                    case BaseType.Int32:
                    case BaseType.UInt32:
                    case BaseType.Float32:
                        return 4;
                    case BaseType.Int64:
                    case BaseType.UInt64:
                    case BaseType.Float64:
                        return 8;
                    default:
                        return 1;
                }
            }
        }

        public string Description { get; set; }

        public string TargetSymbolName { get; set; }

        public string DisplayName { get; set; }

        public string ElementPath { get; set; }

        public string UnitString { get; set; }

        public DataUnit Unit { get; set; }

        public IScaling Scaling { get; set; }
    }

    /// <summary>
    /// Computes the physical value of an internal value.
    /// </summary>
    public interface IScaling
    {
        double Compute(double value);
    }

    [Serializable]
    public abstract class Scaling : IScaling
    {
        public abstract double Compute(double value);
    }

    /// <summary>
    /// Physical value = Lsb * internal value + Offset.
    /// </summary>
    [Serializable]
    public class LinearScaling : Scaling
    {
        public LinearScaling(double lsb, double offset)
        {
            Lsb = lsb;
            Offset = offset;
        }

        public double Lsb { get; private set; }

        public double Offset { get; private set; }

        public override double Compute(double value)
        {
            return Lsb * value + Offset;
        }
    }

    /// <summary>
    /// Physical value = numerator(internal value) / denominator(internal value).
    /// </summary>
    [Serializable]
    public class RationalScaling : Scaling
    {
        public RationalScaling(RationalFunction rationalFunction)
        {
            RationalFunction = rationalFunction;
        }

        public RationalFunction RationalFunction { get; private set; }

        public override double Compute(double value)
        {
            return RationalFunction.Numerator.Evaluate(value) / RationalFunction.Denominator.Evaluate(value);
        }
    }

    [Serializable]
    public class RationalFunction
    {
        public RationalFunction(Polynomial numerator, Polynomial denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public Polynomial Numerator { get; private set; }

        public Polynomial Denominator { get; private set; }
    }

    /// <summary>
    /// A polynomial; coefficient i belongs to x to the power of i.
    /// </summary>
    [Serializable]
    public class Polynomial
    {
        private readonly double[] coefficients;

        public Polynomial(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        public double[] Coefficients
        {
            get { return coefficients; }
        }

        public double Evaluate(double x)
        {
            return MathNet.Numerics.Polynomial.Evaluate(x, coefficients);
        }
    }

    /// <summary>
    /// Interpolates the physical value linearly between the points of its lookup table; outside
    /// the table it keeps the value of the nearest point.
    /// </summary>
    [Serializable]
    public class LookupTableScaling : Scaling
    {
        public LookupTableScaling(XYValue[] lookupTable)
        {
            LookupTable = lookupTable;
        }

        public IList<IXYValue> LookupTable { get; private set; }

        public override double Compute(double value)
        {
            IXYValue first = LookupTable[0];
            if (value <= first.X)
            {
                return first.Y;
            }

            for (int i = 1; i < LookupTable.Count; i++)
            {
                IXYValue lower = LookupTable[i - 1];
                IXYValue upper = LookupTable[i];
                if (value <= upper.X)
                {
                    return lower.Y + (value - lower.X) * (upper.Y - lower.Y) / (upper.X - lower.X);
                }
            }

            return LookupTable[LookupTable.Count - 1].Y;
        }
    }

    public interface IXYValue
    {
        double X { get; }

        double Y { get; }
    }

    [Serializable]
    public class XYValue : IXYValue
    {
        public XYValue(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }
}
