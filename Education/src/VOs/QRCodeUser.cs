/*
 * Holds a contact Guid and name as public fields, not properties.
 */
using System;

namespace Education.VOs
{
    public class QRCodeUser
    {
        public Guid contactId;
        public string contactName;
    }
}
