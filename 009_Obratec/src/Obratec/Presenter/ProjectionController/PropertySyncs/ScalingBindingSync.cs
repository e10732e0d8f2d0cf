/*
 * Binds two double properties through a unit scale factor: values are divided by the factor from
 * source to sink and multiplied by it from sink to source, so the sink shows the source in the
 * unit held in Units.
 */
using System;
using Obratec;
using Obratec.Application.LaserEdge;
using Obratec.DataBinding;


namespace Obratec.Presenter.ProjectionController.PropertySyncs
{
	public class ScalingBindingSync : BindingSync
	{
		private Obratec.Application.LaserEdge.Units _units;

		public ScalingBindingSync(BindingProperty source, BindingProperty sink) : base(source, sink)
		{
			Units = Obratec.Application.LaserEdge.Units.Feet;
		}

		/// <summary>
		/// Gets or sets the unit of measure.
		/// </summary>
		public Obratec.Application.LaserEdge.Units Units
		{
			get { return _units; }
			set
			{
				// A change of unit immediately re-runs the source-to-sink conversion, so the sink
				// shows the value in the new unit without waiting for the source to change.
				if (_units!=value)
				{
					_units = value;
					RaiseChangedEvent("Units", EventArgs.Empty);
					SourceToSink();
				}
			}
		}

		protected override bool SourceToSink()
        {
            // With a scale factor of 2, a source value of 10 gives a sink value of 5, and a sink
            // value of 5 gives back 10. The sink is written only when the exact double differs,
            // and true is returned only then.
            double sinkValue = ((double)Source.Value) / UnitConverter.GetScaleFactor(_units);
            if ((double)Sink.Value != sinkValue)
            {
                Sink.Value = sinkValue;
                return true;
            }
            return false;
        }
        
        protected override bool SinkToSource()
        {
            double sourceValue = ((double)Sink.Value) * UnitConverter.GetScaleFactor(_units);
            if ((double)Source.Value != sourceValue)
            {
                Source.Value = sourceValue;
                return true;
            }
            return false;
        }
	}
}
