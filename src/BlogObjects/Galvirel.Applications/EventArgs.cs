using System;

namespace Galvirel.Applications
{
	/// <summary>
	/// Handler for status (progress) updates.
	/// </summary>
	public delegate void StatusUpdateEventHandler(object sender, StatusUpdateEventArgs e);

	/// <summary>
	/// A status text with an optional progress percentage and related objects.
	/// </summary>
	public class StatusUpdateEventArgs : EventArgs
	{
		private string status;
		private short progress;
		private object[] context;

		/// <summary>
		/// A status text without progress (Progress is -1).
		/// </summary>
		public StatusUpdateEventArgs(string status) : this(status, -1)
		{
		}

		/// <summary>
		/// A status text with a progress percentage and any related objects (Plop, Article).
		/// </summary>
		public StatusUpdateEventArgs(string status, short progress, params object[] context)
		{
			this.status = status == null ? "" : status;
			this.progress = progress;
			this.context = context == null ? new object[0] : context;
		}

		/// <summary>
		/// The status text.
		/// </summary>
		public string Status
		{
			get { return status; }
		}

		/// <summary>
		/// Progress in percent; -1 when there is none.
		/// </summary>
		public short Progress
		{
			get { return progress; }
		}

		/// <summary>
		/// Objects the update is about; never null.
		/// </summary>
		public object[] ContextObjects
		{
			get { return context; }
		}
	}

	/// <summary>
	/// Handler for a changed named string value.
	/// </summary>
	public delegate void StringModifiedEventHandler(object sender, StringModifiedEventArgs e);

	/// <summary>
	/// A named string value changed from OldValue to NewValue.
	/// </summary>
	public class StringModifiedEventArgs : EventArgs
	{
		private string name;
		private string oldValue;
		private string newValue;

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public StringModifiedEventArgs(string name, string oldValue, string newValue)
		{
			this.name = name == null ? "" : name;
			this.oldValue = oldValue == null ? "" : oldValue;
			this.newValue = newValue == null ? "" : newValue;
		}

		/// <summary>
		/// Name of the value.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Value before the change.
		/// </summary>
		public string OldValue
		{
			get { return oldValue; }
		}

		/// <summary>
		/// Value after the change.
		/// </summary>
		public string NewValue
		{
			get { return newValue; }
		}
	}

	/// <summary>
	/// Handler for an event carrying a description.
	/// </summary>
	public delegate void DescribedEventHandler(object sender, DescribedEventArgs e);

	/// <summary>
	/// Event arguments with a description text.
	/// </summary>
	public class DescribedEventArgs : EventArgs
	{
		private string description;

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public DescribedEventArgs(string description)
		{
			this.description = description == null ? "" : description;
		}

		/// <summary>
		/// The description; never null.
		/// </summary>
		public string Description
		{
			get { return description; }
		}
	}

	/// <summary>
	/// Handler for a changed element.
	/// </summary>
	public delegate void ElementModifiedEventHandler(object sender, ElementModifiedEventArgs e);

	/// <summary>
	/// The element (field) with the given name changed.
	/// </summary>
	public class ElementModifiedEventArgs : EventArgs
	{
		private string elementName;

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public ElementModifiedEventArgs(string elementName)
		{
			this.elementName = elementName == null ? "" : elementName;
		}

		/// <summary>
		/// Name of the changed element, e.g. "title".
		/// </summary>
		public string ElementName
		{
			get { return elementName; }
		}
	}

	/// <summary>
	/// A log message with its level and severity.
	/// </summary>
	public class LogEventArgs : EventArgs
	{
		private string message;
		private string function;
		private PowerBlog.BlogObjects.Util.LogLevel level;
		private PowerBlog.BlogObjects.Util.LogEventSeverity severity;

		/// <summary>
		/// Creates the arguments.
		/// </summary>
		public LogEventArgs(string message, string function, PowerBlog.BlogObjects.Util.LogLevel level, PowerBlog.BlogObjects.Util.LogEventSeverity severity)
		{
			this.message = message == null ? "" : message;
			this.function = function == null ? "" : function;
			this.level = level;
			this.severity = severity;
		}

		/// <summary>
		/// The message.
		/// </summary>
		public string Message
		{
			get { return message; }
		}

		/// <summary>
		/// The function that logged it, or "".
		/// </summary>
		public string Function
		{
			get { return function; }
		}

		/// <summary>
		/// Detail level of the message.
		/// </summary>
		public PowerBlog.BlogObjects.Util.LogLevel LogLevel
		{
			get { return level; }
		}

		/// <summary>
		/// Severity of the message.
		/// </summary>
		public PowerBlog.BlogObjects.Util.LogEventSeverity LogEventSeverity
		{
			get { return severity; }
		}
	}
}
