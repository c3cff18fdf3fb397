/*
 * Tracks one background operation for a progress grid: its tasks, a status and the texts shown for
 * it. Setting Status stamps the UTC change time. On Completed it copies the completion text into
 * DisplayStatus and clears IsIndeterminate; on Error it sets the failed text and logs the error
 * message and the faulted tasks' messages. Only Status raises PropertyChanged. The three-string
 * constructor locks the three texts so their setters ignore later outside writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SOLRIFENEndpoints;
using SystemTray.Properties;

namespace SystemTray.HelperClasses;

public class ProgressGridModel : INotifyPropertyChanged
{
    public enum ProgressStatus
    {
        Processing,
        Completed,
        Error
    }

    public ProgressGridModel()
    {
        Id = Guid.NewGuid().ToString();
        Status = ProgressStatus.Processing;
        IsIndeterminate = true;
        Tasks = new List<Task>();
        CanChangeDisplayStatuses = true;
    }

    public ProgressGridModel(Task t) : this()
    {
        Tasks.Add(t);
    }

    /// <summary>
    /// Runs the default constructor first, so the id and Processing status are set before the
    /// texts, and the lock is set last so these assignments still go through.
    /// </summary>
    public ProgressGridModel(string displayStatus, string displayStatusComplete, string errorMessage) : this()
    {
        this.DisplayStatus = displayStatus;
        this.DisplayCompleteStatus = displayStatusComplete;
        this.ErrorMessage = errorMessage;
        CanChangeDisplayStatuses = false;
    }
    public string Id { get; private set; }
    public string Description { get; set; }
    public DateTime StatusChangedTime { get; private set; }

    /// <summary>
    /// Switched on only while Status copies the completion text, so that copy works even when the
    /// texts are locked.
    /// </summary>
    private bool CanChangeDisplayStatusesInternally { get; set; }
    public bool CanChangeDisplayStatuses { get; private set; }
    private string _displayStatus;
    public string DisplayStatus
    {
        get { return _displayStatus; }
        set { if (CanChangeDisplayStatuses || CanChangeDisplayStatusesInternally) { _displayStatus = value; } }
    }
    private string _displayCompleteStatus;
    public string DisplayCompleteStatus
    {
        get { return _displayCompleteStatus; }
        set { if (CanChangeDisplayStatuses || CanChangeDisplayStatusesInternally) { _displayCompleteStatus = value; } }
    }
    private string _errorMessage;
    public string ErrorMessage
    {
        get { return _errorMessage; }
        set { if (CanChangeDisplayStatuses | CanChangeDisplayStatusesInternally) { _errorMessage = value; } }
    }
    public List<Task> Tasks { get; private set; }
    public bool IsIndeterminate { get; private set; }

    public bool HasError => Status == ProgressStatus.Error;

    private ProgressStatus _status;
    public ProgressStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            this.StatusChangedTime = DateTime.UtcNow;
            if (ProgressStatus.Completed == _status)
            {
                // For example, with DisplayCompleteStatus 'Done', setting Completed makes
                // DisplayStatus 'Done' whether or not the texts are locked.
                CanChangeDisplayStatusesInternally = true;
                this.DisplayStatus = this.DisplayCompleteStatus;
                CanChangeDisplayStatusesInternally = false;
                IsIndeterminate = false;
            }
            else if (ProgressStatus.Error == _status)
            {
                // Uses the ordinary setter without the internal switch, so a model with locked
                // texts keeps its current DisplayStatus here.
                this.DisplayStatus = Resources.Failed;
                LogError();
            }
            NotifyPropertyChanged(nameof(Status));
        }
    }

    #region logging

    private void LogError()
    {
        // Writes nothing when logging is off; otherwise writes the error message if there is one,
        // then one line per faulted task with its inner exception's message, or the outer message
        // when there is no inner exception.
        if (!Log.Instance.IsLoggingEnabled)
        {
            return;
        }
        if (!string.IsNullOrEmpty(this.ErrorMessage))
        {
            Log.Instance.Write(this.ErrorMessage);
        }

        Tasks.Where(t => t.IsFaulted && t.Exception != null).ToList().ForEach(t =>
        {
            Log.Instance.Write(t.Exception.InnerException != null
                ? t.Exception.InnerException.Message
                : t.Exception.Message);
        });
    }

    #endregion
    

    #region Property Changed Stuff
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
