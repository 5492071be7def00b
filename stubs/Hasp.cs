// Stand-in for Aladdin.HASP, the .NET API of the hardware licence key. There is no key on this
// machine: Login always refuses, whatever feature or vendor code it is given.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        HaspNotFound = 7
    }

    public class HaspFeature
    {
        public static readonly HaspFeature ProgNumDefault = new HaspFeature();
    }

    public class Hasp : IDisposable
    {
        public Hasp(HaspFeature feature)
        {
        }

        public HaspStatus Login(byte[] vendorCode)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.HaspNotFound;
        }

        public void Dispose()
        {
        }
    }
}
