using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
#if !NETFRAMEWORK
#endif

namespace Print3dService {
  using Zendeno;

  using BinaryReader = System.IO.BinaryReader;
  using BinaryWriter = System.IO.BinaryWriter;
  using SeekOrigin = System.IO.SeekOrigin;
  using MemoryStream = System.IO.MemoryStream;

  internal sealed class JobTask {

    #region Methods
    public JobTask(JobTaskType type, string machineName, Guid machineId) 
    {
      Type = type;
      MachineName = machineName;
      MachineId = machineId;
    }

    public JobTask(JobTaskDto dto)
    {
      Type = dto.Type;
      Report = dto.Report;
      UploadId = dto.UploadId;
      StartUtcTime = dto.StartUtcTime;
      EndUtcTime = dto.EndUtcTime;
      MachineName = dto.MachineName;
      MachineId = dto.MachineId;
      AbortionReason = dto.AbortionReason;
      FailureReason = dto.FailureReason;
    }

    public JobTask(JobTaskPO po)
    {
      Type = po.Type;
      Report = po.Report;
      UploadId = po.UploadId;
      StartUtcTime = po.StartUtcTime;
      EndUtcTime = po.EndUtcTime;
      MachineName = po.MachineName;
      MachineId = po.MachineId;
      AbortionReason = po.AbortionReason;
      FailureReason = po.FailureReason;
    }


    public JobTaskDto ToDto()
    {
      var result = new JobTaskDto {
        Type = Type,
        Report = Report,
        UploadId = UploadId,
        StartUtcTime = StartUtcTime,
        EndUtcTime = EndUtcTime,
        MachineName = MachineName,
        MachineId = MachineId,
        AbortionReason = AbortionReason,
        FailureReason = FailureReason,
      };

      return result;
    }

    public JobTaskPO ToPO()
    {
      var result = new JobTaskPO {
        Type = Type,
        Report = Report,
        UploadId = UploadId,
        StartUtcTime = StartUtcTime,
        EndUtcTime = EndUtcTime,
        MachineName = MachineName,
        MachineId = MachineId,
        AbortionReason = AbortionReason,
        FailureReason = FailureReason,
      };

      return result;
    }

    public void MarkAsStarted()
    {
      Report = null;
      UploadId = null;
      StartUtcTime = DateTime.UtcNow;
      EndUtcTime = DateTime.MinValue;
    }

    public void MarkAsFinished()
    {
      if (StartUtcTime == DateTime.MinValue) {
        StartUtcTime = DateTime.UtcNow;
      }

      EndUtcTime = DateTime.UtcNow;
    }

    public void MarkAsAborted(string reason)
    {
      if (string.IsNullOrEmpty(reason)) {
        throw new ArgumentNullException(nameof(reason));
      }

      MarkAsFinished();

      AbortionReason = reason;
    }

    public void MarkAsFailed(string reason)
    {
      if (string.IsNullOrEmpty(reason)) {
        throw new ArgumentNullException(nameof(reason));
      }

      MarkAsFinished();

      FailureReason = reason;
    }
    #endregion

    #region Properties

    public JobTaskType Type { get; }

    public string Report { get; set; }
    public string UploadId { get; set; }

    private DateTime StartUtcTime { get; set; }
    private DateTime EndUtcTime { get; set; }

    private string MachineName { get; }
    public Guid MachineId { get; }
    public string AbortionReason { get; private set; }
    public string FailureReason { get; private set; }
    #endregion
  }
}
