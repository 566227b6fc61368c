/*
 * Positional record pairing a version with EDT items, without truncate flag or delete keys.
 */
using System;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

public record EDTResponse(int Version, IEnumerable<EDT> Items);
