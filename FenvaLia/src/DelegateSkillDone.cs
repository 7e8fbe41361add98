namespace FenvaLia
{
    //延迟执行技能的回调
    public delegate void delegateSkillDone();
}
