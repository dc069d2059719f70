/// <summary>
/// The time-limit choices: no limit or one of two named presets.
/// </summary>
public enum TimeLimitType
{
    NoLimit,
    t_3min_30s,
    t_10min_60s
}
