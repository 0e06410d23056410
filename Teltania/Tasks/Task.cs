/*
 * Defines three task classes that run work through a fixed lifecycle: a non-generic Task,
 * Task<TInput> carrying an input value, and Task<TInput,TResult> also carrying a result. Each
 * class turns one run into a chain of events: BeforeExecute, then the Execute action set by Run,
 * then AfterExecute, with StatusChanged raised as Status moves through Initializing, Running and
 * Done. The shared error, success, completion, stop and scheduler fields come from AbstractTask. A
 * synchronous run goes through ITask.Execute. An asynchronous run is split in two:
 * ITask.ExecuteAsync runs the first two phases, and ITask.NotifyCompleted must follow it to run
 * AfterExecute, mark completion and report to the scheduler.
 */
namespace Teltania.Tasks {
using System;


#region Task

/// <summary>
/// Task without input or result, and the only one of the three classes that can rethrow a caught
/// error, through mSilentErrors.
/// </summary>
public class Task : AbstractTask, ITask {

    /// <summary>
    /// When true, which is the default, errors from a synchronous run are only stored in Error.
    /// When false, InternalExecute throws the stored error again after the task has been marked
    /// done.
    /// </summary>
    protected bool mSilentErrors = true;

    public event TaskEventHandler BeforeExecute;
    /// <summary>
    /// The handler is copied to a local before the null check, so an unsubscribe between the check
    /// and the call cannot leave a null delegate to invoke.
    /// </summary>
    protected void RaiseEventBeforeExecute()
    {
        TaskEventHandler evt = BeforeExecute;
        if (evt != null) {
            evt(this);
        }
    }
    
    public event TaskEventHandler AfterExecute;
    protected void RaiseEventAfterExecute()
    {
        TaskEventHandler evt = AfterExecute;
        if (evt != null) {
            evt(this);
        }
    }
    
    /// <summary>
    /// Run assigns this event directly, so any handlers added before with += are dropped when Run
    /// is called.
    /// </summary>
    public event Action<Task> Execute;
    
    protected void RaiseEventExecute()
    {
        Action<Task> evt = Execute;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler StatusChanged;
    protected void RaiseEventStatusChanged()
    {
        TaskEventHandler evt = StatusChanged;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler ProgressChanged;
    protected void RaiseEventProgressChanged()
    {
        TaskEventHandler evt = ProgressChanged;
        if (evt != null) {
            evt(this);
        }
    }

    /// <summary>
    /// Progress has a public setter here. Every assignment raises ProgressChanged, even when the
    /// value does not change.
    /// </summary>
    private int _progress;
    
    /// <summary>
    /// Get the current progress value
    /// <br/>Setting the value triggers the <see cref="ProgressChanged"/> event.
    /// </summary>
    public int Progress {
        get {
            return _progress;
        }
        set {
            _progress = value;
            RaiseEventProgressChanged();
        }
    }
    
    /// <summary>
    /// Every assignment raises StatusChanged, repeated values included, so handlers can see the
    /// same status more than once in a row.
    /// </summary>
    private TaskStatus _status;
    public TaskStatus Status {
        get {
            return _status;
        }
        set {
            _status = value;
            RaiseEventStatusChanged();
        }
    }

    public Task() {
    }
    
    /// <summary>
    /// Replaces the whole Execute invocation list with the given action and returns this task for
    /// chaining. Passing null leaves Execute with no handler, and the execute phase then does
    /// nothing.
    /// </summary>
    public IFluentTaskApi Run(Action<Task> executeAction)
    {
        Execute = executeAction;
        return this;
    }

    /// <summary>
    /// BeforeExecute handlers run before Status becomes Initializing, so they still see the status
    /// left by any earlier run.
    /// </summary>
    protected virtual void OnBeforeExecute()
    {
        RaiseEventBeforeExecute();
        Status = TaskStatus.Initializing;
    }

    /// <summary>
    /// Status becomes Running only after the Execute action has returned. If the action throws,
    /// Running is never set.
    /// </summary>
    protected virtual void OnExecute()
    {
        RaiseEventExecute();
        Status = TaskStatus.Running;
    }

    protected virtual void OnAfterExecute()
    {
        RaiseEventAfterExecute();
        Status = TaskStatus.Done;
    }

    /// <summary>
    /// Finishes an asynchronous run. It runs the after phase and keeps any exception from it in
    /// Error. IsSuccessful is never set back to true here, so a failure recorded by
    /// InternalExecuteAsync stays.
    /// </summary>
    protected virtual void OnNotifyCompleted()
    {
        try {
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
    }

    protected virtual void OnStop()
    {
    }
    
    /// <summary>
    /// A successful run raises StatusChanged with Initializing, Running, Done, Done: OnAfterExecute
    /// sets Done and the line after the catch sets it again. If the Execute action throws, the
    /// sequence is Initializing then Done, and AfterExecute is skipped.
    /// </summary>
    private void InternalExecute()
    {
        try {
            // Error, the stop flag and the success flag are reset at the start of each run, so a
            // Stop requested before this call does not carry over.
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
        
        // This throw happens after IsCompleted and Status are already set, so callers that catch
        // it still see a finished task.
        if(mError !=null && !mSilentErrors)
            throw mError;
    }

    /// <summary>
    /// Leaves out the after phase and does not set IsCompleted. Status stays at Running until
    /// ITask.NotifyCompleted calls OnNotifyCompleted.
    /// </summary>
    private void InternalExecuteAsync()
    {
        try {
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }

        if(mError !=null && !mSilentErrors)
            throw mError;
    }

    /// <summary>
    /// The getter goes through GetScheduler, but the setter writes mScheduler directly.
    /// </summary>
    public ITaskScheduler Scheduler  {
        get {
            return GetScheduler();
        }
        set {
            mScheduler = value;
        }
    }

    public bool IsCompleted {
        get {
            return mIsCompleted;
        }
        protected set {
            mIsCompleted = value;
        }
    }

    public bool IsSuccessful {
        get {
            return mIsSuccessful;
        }
        protected set {
            mIsSuccessful = value;
        }
    }

    /// <summary>
    /// Implemented explicitly, so this property is only reachable through an ITask reference.
    /// </summary>
    bool ITask.RepeatRequired {
        get {
            return GetRepeatRequired();
        }
    }

    DateTime ITask.DesiredStartTime {
        get {
            return GetDesiredStartTime();
        }
    }

    public Exception Error {
        get {
            return mError;
        }
        protected set {
            mError = value;
        }
    }

    void ITask.Execute() {
        InternalExecute();
    }

    void ITask.ExecuteAsync() {
        InternalExecuteAsync();
    }

    /// <summary>
    /// Sets the stop flag and calls the OnStop hook, which is empty here. Subclasses override
    /// OnStop to react to the request.
    /// </summary>
    void ITask.Stop() {
        mStopRequested = true;
        OnStop();
    }

    /// <summary>
    /// OnNotifyCompleted runs first, so the task is already complete and Done when the scheduler is
    /// told. The call goes through the mScheduler field, not the Scheduler property.
    /// </summary>
    void ITask.NotifyCompleted() {
        OnNotifyCompleted();
        mScheduler.NotifyTaskCompleted(this);
    }
}

#endregion

#region Task<TInput>

/// <summary>
/// Same lifecycle as Task, adding an Input value. InternalExecute here never rethrows, so errors
/// only reach callers through Error and IsSuccessful.
/// </summary>
public class Task<TInput> : AbstractTask, ITask<TInput>, ITask {

    public event TaskEventHandler<TInput> BeforeExecute;

    protected void RaiseEventBeforeExecute()
    {
        TaskEventHandler<TInput> evt = BeforeExecute;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput> AfterExecute;
    protected void RaiseEventAfterExecute()
    {
        TaskEventHandler<TInput> evt = AfterExecute;
        if (evt != null) {
            evt(this);
        }
    }

    public event Action<Task<TInput>> Execute;
    protected void RaiseEventExecute()
    {
        Action<Task<TInput>> evt = Execute;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput> StatusChanged;
    protected void RaiseEventStatusChanged()
    {
        TaskEventHandler<TInput> evt = StatusChanged;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput> ProgressChanged;
    protected void RaiseEventProgressChanged()
    {
        TaskEventHandler<TInput> evt = ProgressChanged;
        if (evt != null) {
            evt(this);
        }
    }
    
    private int _progress;
    
    /// <summary>
    /// Get the current progress value
    /// <br/>Setting the value triggers the <see cref="ProgressChanged"/> event.
    /// </summary>
    public int Progress {
        get {
            return _progress;
        }
        // The setter is protected, unlike in Task, so an Execute action written outside a subclass
        // cannot change Progress.
        protected set {
            _progress = value;
            RaiseEventProgressChanged();
        }
    }

    private TaskStatus _status;
    public TaskStatus Status {
        get {
            return _status;
        }
        protected set {
            _status = value;
            RaiseEventStatusChanged();
        }
    }

    public Task() {
    }
    
    /// <summary>
    /// As in Task, this replaces every Execute handler. The action receives this task, so it can
    /// read Input.
    /// </summary>
    public IFluentTaskApi Run(Action<Task<TInput>> executeAction)
    {
        Execute = executeAction;
        return this;
    }

    protected virtual void OnBeforeExecute()
    {
        RaiseEventBeforeExecute();
        Status = TaskStatus.Initializing;
    }

    protected virtual void OnExecute()
    {
        RaiseEventExecute();
        Status = TaskStatus.Running;
    }

    protected virtual void OnAfterExecute()
    {
        RaiseEventAfterExecute();
        Status = TaskStatus.Done;
    }
    
    protected virtual void OnNotifyCompleted()
    {
        try {
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
    }

    protected virtual void OnStop()
    {
    }

    /// <summary>
    /// A run's exception is never thrown to the caller here. It is kept in Error with IsSuccessful
    /// false.
    /// </summary>
    private void InternalExecute()
    {
        try {
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
    }

    private void InternalExecuteAsync()
    {
        try {
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
    }

    /// <summary>
    /// Input is not cleared between runs, so a repeated run sees the last value assigned.
    /// </summary>
    private TInput _input;

    public TInput Input {
        get {
            return _input;
        }
        set {
            _input = value;
        }
    }

    /// <summary>
    /// Unlike Task, the getter returns mScheduler directly instead of calling GetScheduler.
    /// </summary>
    public ITaskScheduler Scheduler  {
        get {
            return mScheduler;
        }
        set {
            mScheduler = value;
        }
    }

    public bool IsCompleted {
        get {
            return mIsCompleted;
        }
        protected set {
            mIsCompleted = value;
        }
    }

    public bool IsSuccessful {
        get {
            return mIsSuccessful;
        }
        protected set {
            mIsSuccessful = value;
        }
    }

    public Exception Error {
        get {
            return mError;
        }
        protected set {
            mError = value;
        }
    }

    bool ITask.RepeatRequired {
        get {
            return GetRepeatRequired();
        }
    }

    DateTime ITask.DesiredStartTime {
        get {
            return GetDesiredStartTime();
        }
    }

    void ITask.Execute() {
        InternalExecute();
    }

    void ITask.ExecuteAsync() {
        InternalExecuteAsync();
    }
    
    void ITask.Stop() {
        mStopRequested = true;
        OnStop();
    }

    /// <summary>
    /// The scheduler is notified only after OnNotifyCompleted has recorded completion and any
    /// after-phase error.
    /// </summary>
    void ITask.NotifyCompleted() {
        OnNotifyCompleted();
        mScheduler.NotifyTaskCompleted(this);
    }
}

#endregion

#region Task<TInput,TResult>

/// <summary>
/// Adds a Result next to Input. The lifecycle steps and error handling are the same as in
/// Task&lt;TInput&gt;.
/// </summary>
public class Task<TInput,TResult> : AbstractTask, ITask<TInput,TResult>, ITask {

    public event TaskEventHandler<TInput, TResult> BeforeExecute;

    protected void RaiseEventBeforeExecute()
    {
        TaskEventHandler<TInput, TResult> evt = BeforeExecute;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput, TResult> AfterExecute;
    protected void RaiseEventAfterExecute()
    {
        TaskEventHandler<TInput, TResult> evt = AfterExecute;
        if (evt != null) {
            evt(this);
        }
    }

    public event Action<Task<TInput,TResult>> Execute;
    protected void RaiseEventExecute()
    {
        Action<Task<TInput,TResult>> evt = Execute;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput,TResult> StatusChanged;
    protected void RaiseEventStatusChanged()
    {
        TaskEventHandler<TInput,TResult> evt = StatusChanged;
        if (evt != null) {
            evt(this);
        }
    }

    public event TaskEventHandler<TInput,TResult> ProgressChanged;
    protected void RaiseEventProgressChanged()
    {
        TaskEventHandler<TInput,TResult> evt = ProgressChanged;
        if (evt != null) {
            evt(this);
        }
    }
    
    private int _progress;
    
    /// <summary>
    /// Get the current progress value
    /// <br/>Setting the value triggers the <see cref="ProgressChanged"/> event.
    /// </summary>
    public int Progress {
        get {
            return _progress;
        }
        protected set {
            _progress = value;
            RaiseEventProgressChanged();
        }
    }
    
    private TaskStatus _status;
    public TaskStatus Status {
        get {
            return _status;
        }
        protected set {
            _status = value;
            RaiseEventStatusChanged();
        }
    }

    public Task() {
    }

    public IFluentTaskApi Run(Action<Task<TInput,TResult>> executeAction)
    {
        Execute = executeAction;
        return this;
    }

    protected virtual void OnBeforeExecute()
    {
        RaiseEventBeforeExecute();
        Status = TaskStatus.Initializing;
    }

    protected virtual void OnExecute()
    {
        RaiseEventExecute();
        Status = TaskStatus.Running;
    }

    protected virtual void OnAfterExecute()
    {
        RaiseEventAfterExecute();
        Status = TaskStatus.Done;
    }
    
    protected virtual void OnNotifyCompleted()
    {
        try {
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
    }
    
    protected virtual void OnStop()
    {
    }

    /// <summary>
    /// A synchronous run ends with IsCompleted true and Status Done whether it succeeded or not.
    /// Check IsSuccessful and Error to tell the two apart.
    /// </summary>
    private void InternalExecute()
    {
        try {
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
            OnAfterExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
            
        mIsCompleted = true;
        Status = TaskStatus.Done;
    }

    private void InternalExecuteAsync()
    {
        try {
            mError = null;
            mStopRequested = false;
            mIsSuccessful = true;
            OnBeforeExecute();
            OnExecute();
        }
        catch(Exception error) {
            mError = error;
            mIsSuccessful = false;
        }
    }

    private TInput _input;
    
    public TInput Input {
        get {
            return _input;
        }
        set {
            _input = value;
        }
    }

    /// <summary>
    /// No lifecycle step writes or clears Result. It holds whatever the Execute action or a caller
    /// assigned, including a value left from an earlier run.
    /// </summary>
    private TResult _result;

    public TResult Result {
        get {
            return _result;
        }
        set {
            _result = value;
        }
    }

    public ITaskScheduler Scheduler  {
        get {
            return mScheduler;
        }
        set {
            mScheduler = value;
        }
    }

    public bool IsCompleted {
        get {
            return mIsCompleted;
        }
        protected set {
            mIsCompleted = value;
        }
    }

    public bool IsSuccessful {
        get {
            return mIsSuccessful;
        }
        protected set {
            mIsSuccessful = value;
        }
    }

    public Exception Error {
        get {
            return mError;
        }
        protected set {
            mError = value;
        }
    }

    bool ITask.RepeatRequired {
        get {
            return GetRepeatRequired();
        }
    }

    DateTime ITask.DesiredStartTime {
        get {
            return GetDesiredStartTime();
        }
    }

    void ITask.Execute() {
        InternalExecute();
    }

    void ITask.ExecuteAsync() {
        InternalExecuteAsync();
    }

    void ITask.Stop() {
        mStopRequested = true;
        OnStop();
    }

    /// <summary>
    /// Must follow ITask.ExecuteAsync. Calling it on its own still raises AfterExecute and reports
    /// the task as completed.
    /// </summary>
    void ITask.NotifyCompleted() {
        OnNotifyCompleted();
        mScheduler.NotifyTaskCompleted(this);
    }
}

#endregion
}
