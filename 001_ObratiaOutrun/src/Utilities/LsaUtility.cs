/*
 * Resolves the account name to its binary SID, opens the local policy with rights to create
 * accounts and look up names, adds one privilege and closes the policy handle again. NTSTATUS
 * results are turned into Windows error codes, so 0 means success.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Obratia.Outrun.Utilities.LocalSystem
{
    /// <summary>
    /// Grants an account a right (e.g. SeServiceLogonRight) through the local security policy (advapi32 LSA).
    /// </summary>
    public static class LsaUtility
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public string Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        private const int POLICY_CREATE_ACCOUNT = 0x00000010;
        private const int POLICY_LOOKUP_NAMES = 0x00000800;

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>
        /// Adds the privilege to the account; returns 0 or the Windows error code.
        /// </summary>
        public static long SetRight(string accountName, string privilegeName)
        {
            // An unknown name makes Translate throw rather than return an error code.
            SecurityIdentifier sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            // The attributes struct stays zeroed; IntPtr.Zero as the system name targets the local
            // machine.
            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            IntPtr policy;
            uint status = LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out policy);
            if (status != 0)
            {
                // No handle exists yet, so this return sits before the try whose finally closes
                // it.
                return LsaNtStatusToWinError(status);
            }

            try
            {
                LSA_UNICODE_STRING[] rights = new LSA_UNICODE_STRING[1];
                rights[0].Buffer = privilegeName;
                // Lengths are in bytes: "SeServiceLogonRight" has 19 characters, giving Length 38
                // and MaximumLength 40 with room for a terminator.
                rights[0].Length = (ushort)(privilegeName.Length * UnicodeEncoding.CharSize);
                rights[0].MaximumLength = (ushort)((privilegeName.Length + 1) * UnicodeEncoding.CharSize);
                status = LsaAddAccountRights(policy, sidBytes, rights, 1);
                return status == 0 ? 0 : LsaNtStatusToWinError(status);
            }
            finally
            {
                // Runs whether adding the right worked or not, so the policy handle is released on
                // every path past the open.
                LsaClose(policy);
            }
        }
    }
}
