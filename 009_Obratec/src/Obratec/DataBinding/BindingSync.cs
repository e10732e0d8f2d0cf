using System;

namespace Obratec.DataBinding
{
	/// <summary>
	/// Keeps a sink property equal to a source property. The source is copied to the sink at
	/// construction; afterwards a change event of a parent whose path is in the property's Events
	/// copies that side onto the other.
	/// </summary>
	public class BindingSync : BindingSource, IDisposable
	{
		private BindingProperty _source;
		private BindingProperty _sink;
		private ChangedEventHandler _sourceHandler;
		private ChangedEventHandler _sinkHandler;

		public BindingSync(BindingProperty source, BindingProperty sink)
		{
			_source = source;
			_sink = sink;
			_sourceHandler = (ChangedEventHandler)ChangedEventHandlerShim.Create(new ChangedEventHandler(Source_PropertyChanged));
			_sinkHandler = (ChangedEventHandler)ChangedEventHandlerShim.Create(new ChangedEventHandler(Sink_PropertyChanged));
			((IBindingSource)_source.Parent).PropertyChanged += _sourceHandler;
			((IBindingSource)_sink.Parent).PropertyChanged += _sinkHandler;
			SourceToSink();
		}

		public BindingProperty Source
		{
			get { return _source; }
		}

		public BindingProperty Sink
		{
			get { return _sink; }
		}

		private void Source_PropertyChanged(IBindingSource sender, string path, EventArgs args)
		{
			if (_source.Events.HasPropertyChanged(path))
				SourceToSink();
		}

		private void Sink_PropertyChanged(IBindingSource sender, string path, EventArgs args)
		{
			if (_sink.Events.HasPropertyChanged(path))
				SinkToSource();
		}

		/// <summary>
		/// Copies the source value to the sink when they differ; true when it wrote.
		/// </summary>
		protected virtual bool SourceToSink()
		{
			object value = _source.Value;
			if (Object.Equals(value, _sink.Value))
				return false;
			_sink.Value = value;
			return true;
		}

		protected virtual bool SinkToSource()
		{
			object value = _sink.Value;
			if (Object.Equals(value, _source.Value))
				return false;
			_source.Value = value;
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			((IBindingSource)_source.Parent).PropertyChanged -= _sourceHandler;
			((IBindingSource)_sink.Parent).PropertyChanged -= _sinkHandler;
		}
	}
}
