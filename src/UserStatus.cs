/// <summary>
/// Groups a user's status lists, such as beginner missions, login bonuses and comeback data, with
/// badges, maintenance flags and share_item in one container.
/// </summary>
public class UserStatus
{
    public TBeginnerMission[] t_beginner_mission;
    public TLoginBonus[] t_login_bonus;
    public Badges badges;
    public TEpisodeTalkGroup[] push_story_talk_data;
    public TMaintenance t_maintenance;
    public TLoginBonusBeginner[] t_login_bonus_beginner;
    public SharaItem share_item;
    public ComebackData[] comeback_data;
    public AnniversaryData[] anniversary_data;
}
