using System;
using InsiderServer.Common;

namespace InsiderServer.PC
{
    public class PrerequisiteChecker : IPrerequisiteChecker
    {
        public bool IsFlashInstalled()
        {            
            // Only checks that the Flash ActiveX ProgID is registered; the type is never
            // instantiated, so a broken install still counts as present.
            Type _type;
            try
            {
                _type = Type.GetTypeFromProgID("ShockwaveFlash.ShockwaveFlash");
            }
            catch (NotImplementedException)
            {
                // Mono has no COM registry, so nothing can be registered there.
                return false;
            }
            return _type != null;
        }
    }
}
