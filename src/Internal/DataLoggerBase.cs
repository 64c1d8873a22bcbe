using System;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    [Serializable]
    internal abstract class DataLoggerBase
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The owner is excluded from serialization, so after deserializing Owner is null until it
        /// is set again; the Id survives.
        /// </summary>
        [NonSerialized]
        private IDataLoggerBase owner;

        public IDataLoggerBase Owner { get { return owner; } set { owner = value; } }
        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggerBase"/> class.
        /// </summary>
        protected DataLoggerBase(IDataLoggerBase owner)
        {
            // Each new logger gets a fresh identity; use the other constructor to restore a known
            // Id.
            Id = Guid.NewGuid();
            this.owner = owner;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggerBase"/> class.
        /// </summary>
        /// <param name="id">The id which to set.</param>
        protected DataLoggerBase(IDataLoggerBase owner, Guid id)
        {
            Id = id;
            this.owner = owner;
        }
    }
}
