/*
 * Gets and sets an object's security, typed by its security class and a struct rights type.
 */
namespace Print3dService
{
   internal interface ISecurableObject<TSecurity, TRights>
      where TSecurity : ObjectSecurityBase
      where TRights   : struct
   {
      TSecurity   GetAccessControl();
      void        SetAccessControl(TSecurity security, UpdateObjectSecurityOptions options);
   }
}
