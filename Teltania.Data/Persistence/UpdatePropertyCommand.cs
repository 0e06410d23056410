/*
 * Records one property change, with its name, old and new values, logged by the context when a
 * tracked object reports a change. The layer processes it like a whole-object update, and
 * SimplifyBatch skips later updates of an object that already has a queued command, so in a batch
 * only the first recorded change per object is kept. Its text form is what the context writes when
 * logging commands.
 */
namespace Teltania.Data.Persistence
{
    public class UpdatePropertyCommand : PersistentObjectCommand
    {
        private string mPropertyName = string.Empty;
        private object mOldValue = null;
        private object mNewValue = null;

        [Savable]
        public string PropertyName
        {
            get { return mPropertyName; }
            set { mPropertyName = value; }
        }

        /// <summary>
        /// Unlike PropertyName and NewValue, this property carries no Savable attribute.
        /// </summary>
        public object OldValue
        {
            get { return mOldValue; }
            set { mOldValue = value; }
        }

        [Savable]
        public object NewValue
        {
            get { return mNewValue; }
            set { mNewValue = value; }
        }

        public override string ToString()
        {
            return string.Format("Update Object Command - Property: {0} - Old: {1} - New: {2} - {3}", mPropertyName, mOldValue, mNewValue, base.ToString());
        }

        public UpdatePropertyCommand()
        {
        }

        public UpdatePropertyCommand(IPersistentObject target, string propertyName, object oldValue, object newValue)
            : base(target)
        {
            mPropertyName = propertyName;
            mOldValue = oldValue;
            mNewValue = newValue;
        }
    }
}
