/*
 * Typed value holders built on DataItem. The generic base keeps one value of type T under a lock
 * on the instance. Local writes go through the Value setter, which marks the item dirty and raises
 * notifications. Incoming values go through the internal SetValue, which gives way to a pending
 * local write unless ReadAlways is set. NumericDataItem adds a bounded scale factor, and each
 * sealed class fixes T and registers its own "Parameters" dependency property.
 */
using System;
using System.Windows;
namespace MisaLio.Client.Data
{
    public class ValueWrittenEventArgs : EventArgs
    {
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Stores the Guid passed in; nothing else is carried.
        /// </summary>
        public ValueWrittenEventArgs(Guid id)
        {
            Id = id;
        }
    }

    public abstract class TypedDataItem<T> : DataItem
    {
    	/// <summary>
    	/// Both setters write this under lock(this); GetValueAsObject returns it boxed without
    	/// taking the lock.
    	/// </summary>
    	protected T _value;
         	
        public override object GetValueAsObject()
        {
            return _value;
        }

        public T Value
        {
        	get{ return _value; }
            set
            {
                // Checked before the lock, so a rejected write leaves both the value and IsDirty
                // unchanged.
                if (Access == DataItemAccess.ReadOnly)
                {
                    throw new Exception("Tag is read-only");
                }

                // Value and IsDirty change together so SetValue cannot run between them and
                // overwrite the new local value.
                lock (this)
                {
                    _value = value;
                    IsDirty = true;
                }

                // Notifications are raised after the lock is released.
                NotifyPropetyChanged("Value");
                NotifyValueWritten();
            }
        }

        internal void SetValue(T value)
        {
            bool changed = false;
            lock (this)
            {
                // Example: after Value = 5 sets IsDirty, an incoming 3 is dropped until IsDirty is
                // cleared, unless ReadAlways is true.
                if (!IsDirty || ReadAlways) // Don't overwrite if local write is pending
                {
                    _value = value;
                    changed = true;
                }
            }

            // Raised whenever the store happened, even if the new value equals the old one.
            if (changed)
                NotifyPropetyChanged("Value");
        }
    }

    public abstract class NumericDataItem<T> : TypedDataItem<T>
    {
        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                // Don't set an invalid scale factor
                try
                {
                    double absValue = Math.Abs(value);
                    // Checks magnitude, so sign is kept: -0.5 is accepted, while 0, 2e10 and NaN
                    // are ignored and the previous factor (initially 1.0) stays.
                    if (absValue >= 1e-11 && absValue <= 1e10)
                        _scaleFactor = value;
                }
                catch (Exception)
                {
                }
            }
        }

        protected double _scaleFactor = 1.0;
    }

    public sealed class IntDataItem : NumericDataItem<int>
    {
        /// <summary>
        /// Registered per owner type because a dependency property name must be unique per owner;
        /// null metadata gives no default or change callback.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(IntDataItem), null);
    }

    public sealed class UIntDataItem : NumericDataItem<uint>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(UIntDataItem), null);
    }

    public sealed class Int64DataItem : NumericDataItem<long>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(Int64DataItem), null);
    }

    public sealed class UInt64DataItem : NumericDataItem<ulong>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(UInt64DataItem), null);
    }

    public sealed class DoubleDataItem : NumericDataItem<double>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(DoubleDataItem), null);
    }

    public sealed class BoolDataItem : TypedDataItem<bool>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(BoolDataItem), null);
    }

    public sealed class StringDataItem : TypedDataItem<string>
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(string), typeof(StringDataItem), null);
    }
}
