/*
 * Key and value kinds for device dumps; neither enum carries a JSON converter attribute.
 */
using Newtonsoft.Json;

using System;

using Jaltelio.DST.Framework.Contracts;
using System.Security.Cryptography;

namespace Jaltelio.DST.Framework {
    public enum DeviceDumpKeyType {
        String,
        Address16
    }

    public enum DeviceDumpValueType {
        Any,
        Bits16
    }
}
