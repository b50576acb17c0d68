/*
 * Holds the plugin's stored settings. InstallAsync saves their defaults, such as 30-day retention
 * and 5 attempts, and UpdateAsync reads Version to decide whether to raise it to 100.
 */
using MelveVo.Plugin.Marketplace.Otto.Domain;
 using Nop.Core.Configuration;
using System;

namespace MelveVo.Plugin.Marketplace.Otto;

public class OttoMarketplaceSettings : ISettings
{
 public IntegrationLogMode LogMode { get; set; }
 public int LogRetentionDays { get; set; }
 public int PiiRetentionDays { get; set; }
 public int MaxAttempts { get; set; }
 public int ProductsPerRun { get; set; }
 public int PriceQuantityPerRun { get; set; }
 public bool showDebugInfo { get; set; }
 public string SerialNumber { get; set; }
 public int Version { get; set; }
}
