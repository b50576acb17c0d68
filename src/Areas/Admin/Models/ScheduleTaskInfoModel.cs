using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Marketplace.Otto.Areas.Admin.Models;

/// <summary>
/// Рядок таблиці «Фонові завдання» картки налаштувань.
/// </summary>
public record ScheduleTaskInfoModel : BaseNopModel
{
    /// <summary>
    /// Назва задачі.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Наявність запису задачі.
    /// </summary>
    public bool Exists { get; set; }

    /// <summary>
    /// Стан задачі.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>Інтервал запуску, хв.</summary>
    public int IntervalMinutes { get; set; }

    /// <summary>Час останнього запуску задачі.</summary>
    public DateTime? LastStart { get; set; }

    /// <summary>
    /// Час останнього успішного запуску.
    /// </summary>
    public DateTime? LastSuccess { get; set; }

    /// <summary>
    /// Ім'я кнопки «Запустити зараз» (значення форми, що вибирає дію запуску).
    /// </summary>
    public string? RunButtonName { get; set; }
}
