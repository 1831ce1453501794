using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

#if !NETFRAMEWORK
#endif

using Zendeno;


namespace Print3dService {

  internal sealed class JobTaskUploadContext {

    public JobTaskUploadContext(IFileBatch input)
    {
      Input = input;
    }

    public IFileBatch Input { get; }
    public string UploadId { get; set; }
    public bool NoPrint { get; set; }
  }
}
