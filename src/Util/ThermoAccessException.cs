/*
 * Defines an exception type whose constructors pass an optional message and inner cause to
 * Exception.
 */
using System;

namespace ThermoAccess.Util;

public class ThermoAccessException : Exception
{
    public ThermoAccessException() {}

    public ThermoAccessException(string message) : base(message) {}

    public ThermoAccessException(string message, Exception innerException) : base(message, innerException) {}
}
