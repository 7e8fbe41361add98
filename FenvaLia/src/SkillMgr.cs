/*
 * Maps skill ids to creators that build the matching Skill class. RegisterSkills fills a static
 * map, where id 0 holds plain Skill as the fallback and other ids hold dedicated subclasses.
 * CreateById first requires the id to exist in SkillInfo.table. It then picks the id's own
 * creator, or the id-0 one, and that creator constructs the skill and calls Init with the id,
 * level and caster. RegisterSkills has to run first; otherwise the fallback lookup throws, and
 * CreateById logs the error and returns null.
 */
using System;
using System.Collections.Generic;
using FenvaLia;

namespace FenvaLia
{
    /// <summary>
    /// The new() constraint lets this creator build any Skill subclass, and it calls Init before
    /// returning, so callers always receive an initialized instance.
    /// </summary>
    public class TemplateSkillCreator<T> : SkillCreator where T : Skill, new()
    {
        public Skill NewSkill(int id, int level, FightEntity caster)
        {
            T skill = new T();
            skill.Init(id, level, caster);
            return skill;
        }
    }


    public class SkillMgr
    {
        //技能管理器中保存的技能创建器对应表
        static Dictionary<int,SkillCreator> skillMap = new Dictionary<int,SkillCreator>();

        //注册单个技能
        public static void RegisterSkill(int id, SkillCreator creator)
        {
            // Assignment through the indexer means registering an id again replaces the earlier
            // creator instead of throwing.
            skillMap[id] = creator;
        }

        //建立该技能
        public static Skill CreateById(int id, int level, FightEntity caster)
        {
            // Any exception, including one from Init or a missing id-0 creator, is logged and
            // turned into a null result, so callers must check for null.
            try
            {
                // The id must be present in SkillInfo.table even if a dedicated creator is
                // registered for it.
                if (!SkillInfo.table.ContainsKey(id))
                {
                    System.Console.WriteLine("Create Skill Failed! id={0}", id);
                    return null;
                }
		
                int skillId = id;
		
                Skill skill;
                //优先采用专属技能类模板
                if (skillMap.ContainsKey(skillId))
                {
                    skill = skillMap[skillId].NewSkill(id, level, caster);
                }
                else //使用基础技能类模板
                {
                    skill = skillMap[0].NewSkill(id, level, caster);
                }
		

                return skill;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Create Skill Failed! id={0},{1}", id, e.Message);
            }

            return null;
        }

        //注册所有技能
        public static void RegisterSkills()
        {
            //注册最基础的技能
            RegisterSkill(0, new TemplateSkillCreator<Skill>());

            //注册专属技能（包含属性特化技能）
            RegisterSkill(2060, new TemplateSkillCreator<SkillDmgAndHeal>());
            RegisterSkill(2082, new TemplateSkillCreator<SkillChunGe>());
            RegisterSkill(2141, new TemplateSkillCreator<SkillDmgAndHeal>());
            RegisterSkill(2072, new TemplateSkillCreator<SkillZhanSha>());
            RegisterSkill(2120, new TemplateSkillCreator<SkillRen>());
            RegisterSkill(2508, new TemplateSkillCreator<SkillJianMie>());
            RegisterSkill(2524, new TemplateSkillCreator<SkillClearLegionEnerge>());
            RegisterSkill(2525, new TemplateSkillCreator<SkillBingShuangChongJi>());
            RegisterSkill(2528, new TemplateSkillCreator<SkillLingHunRanShao>());
            RegisterSkill(2531, new TemplateSkillCreator<SkillDianRan>());
            RegisterSkill(2541, new TemplateSkillCreator<SkillWhenNoMeleeAttack>());

            RegisterSkill(2160, new TemplateSkillCreator<SkillChongFeng>());
            RegisterSkill(2173, new TemplateSkillCreator<SkillManaBurn>());
            RegisterSkill(2197, new TemplateSkillCreator<SkillEMoZhuiJi>());
            RegisterSkill(2207, new TemplateSkillCreator<SkillMultiShoot>());
            RegisterSkill(2181, new TemplateSkillCreator<SkillYaoShu>());
            RegisterSkill(2170, new TemplateSkillCreator<SkillDmgAndHeal>());
            RegisterSkill(2221, new TemplateSkillCreator<SkillMoFaRanShao>());
            RegisterSkill(2225, new TemplateSkillCreator<SkillYingYongFeiYue>());
            RegisterSkill(2217, new TemplateSkillCreator<SkillShengGuangShu>());

            RegisterSkill(2244, new TemplateSkillCreator<SkillFangWanCaiNengSi>());

            RegisterSkill(2543, new TemplateSkillCreator<SkillZiCan>());

            //注册召唤技能
            RegisterSkill(2187, new TemplateSkillCreator<SkillFengHuang>());
            // 2187 and 2243 both build SkillFengHuang.
            RegisterSkill(2243, new TemplateSkillCreator<SkillFengHuang>());
            RegisterSkill(2251, new TemplateSkillCreator<SkillDmgAndHeal>());
        }
    }
}
