/*
 * Copies one source question into one or more exams inside a caller's transaction. For each target
 * exam it builds a detail record from the question row and shuffles words, options and
 * line-matching images as the question mode requires. It then rewrites the stored answer so it
 * still points at the right items after shuffling. Finally it inserts the detail, followed by its
 * options, line images and word audio. Child records point to the detail through DetailID, so the
 * detail is built and created first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DALMERO.BLL.Base;
using WS.DAL;
using WS.Entity;
using WS.Utility;

namespace DALMERO.BLL.Module
{
    public class QuestionExamBLL : BaseBLL
    {
        public QuestionExamBLL(WSUserInfo pUserInfo)
            : base(pUserInfo)
        {
        }

        /// <summary>
        /// 插入试卷题目
        /// 插入新的Qs到试卷里
        /// </summary>
        public string AddQsInExam(List<string> listExamID,DataSet ds71,string QsID,IDbTransaction transaction)
        {  
            string QsListID = "";
            foreach (var r in listExamID)
            { 
                DataTable firstTable = ds71.Tables[0];
                DataTable secondTable = ds71.Tables[1];
                DataTable thirdTable = ds71.Tables[2];
                DataTable fourthTable = ds71.Tables[3];
                // Each exam gets its own new TID and its own shuffle, since everything below runs
                // once per entry.
                var ExamID = r.Split('|')[0].ToString();
                int sort = Convert.ToInt32(r.Split('|')[1]);
                TS72_01_ExamDetailDAO ts72 = new TS72_01_ExamDetailDAO(CurrentUserInfo);

                TS72_01_ExamDetailInfo examInfo = new TS72_01_ExamDetailInfo();
                examInfo.TID = Guid.NewGuid();
                QsListID = examInfo.TID.ToString();
                examInfo.ExamID = ExamID;
                examInfo.OriginalQuestionID = QsID;
                examInfo.Qs_Mode = firstTable.Rows[0]["Qs_Mode"].ToString();
                examInfo.Qs_Img = firstTable.Rows[0]["Qs_Img"].ToString();
                examInfo.Qs_Audio = firstTable.Rows[0]["Qs_Audio"].ToString();
                examInfo.OriginalQsCode = firstTable.Rows[0]["QsCode"].ToString();                
                examInfo.IsShowTitle = Convert.ToInt32(firstTable.Rows[0]["IsShowTitle"]);
                examInfo.IsShowImg = Convert.ToInt32(firstTable.Rows[0]["IsShowImg"]);
                examInfo.IsShowAudio = Convert.ToInt32(firstTable.Rows[0]["IsShowAudio"]);
                // 没分的也是按0来算
                examInfo.Score = 0;
                examInfo.sort = sort;
                var sName = firstTable.Rows[0]["QsModeName"].ToString();
                var sAnswer = firstTable.Rows[0]["answer"].ToString();
                // sAnswer_Temp keeps the source answer. sAnswer is the value that gets stored, and
                // the option or line-image steps below may rewrite it.
                var sAnswer_Temp = sAnswer;
                // For sentence-reorder questions, the English and Chinese titles are split on
                // single spaces and shuffled, and the answer is left as is.
                if(sName.IndexOf("句子重组")>=0)
                {
                    List<string> newList1 = new List<string>();
                    List<string> newList2 = new List<string>();
                    string enTitle = firstTable.Rows[0]["EN_Title"].ToString();
                    string cnTitle = firstTable.Rows[0]["CN_Title"].ToString();
                    if (!string.IsNullOrEmpty(enTitle))
                    {
                        newList1 = enTitle.Split(' ').ToList();
                        // Ordering by a fresh Guid per item gives a random permutation; the same
                        // idiom shuffles the options and images below.
                        newList1 = newList1.OrderBy(item => Guid.NewGuid()).ToList();
                        

                    }
                    if (!string.IsNullOrEmpty(cnTitle))
                    {
                        newList2 = cnTitle.Split(' ').ToList();
                        newList2 = newList2.OrderBy(item => Guid.NewGuid()).ToList();
                      
                    }
                     
                    string strTemp = "";
                    if(newList1.Count>0)
                    {
                        foreach (var s in newList1)
                        {
                            strTemp = strTemp + s + " ";
                        }
                        examInfo.EN_Title = strTemp;
                    }
                    strTemp = "";
                    if (newList2.Count > 0)
                    {
                        foreach (var s in newList2)
                        {
                            strTemp = strTemp + s + " ";
                        }
                        examInfo.CN_Title = strTemp;
                    }
                }
                else
                {
                    examInfo.EN_Title = firstTable.Rows[0]["EN_Title"].ToString();
                    examInfo.CN_Title = firstTable.Rows[0]["CN_Title"].ToString();//原来重组是打乱
                }
               
                //选项
                List<TS72_02_ExamDetail_OptionsInfo> OptionList = new List<TS72_02_ExamDetail_OptionsInfo>();
               
                if (secondTable.Rows.Count > 0)
                {                    
                    List<DataRow> newList = new List<DataRow>();                    
                    TS72_02_ExamDetail_OptionsInfo optionInfo = new TS72_02_ExamDetail_OptionsInfo();
                    foreach (DataRow dr in secondTable.Rows)
                    {
                        newList.Add(dr);
                    }
                    // True/false questions keep the source option order, numbered 1, 2 and so on
                    // in that order, and their answer is not remapped.
                    if (sName.IndexOf("判断") >= 0)
                    {
                        int count = 1;
                        sAnswer = sAnswer_Temp;
                        foreach (DataRow d in newList)
                        {
                            optionInfo = new TS72_02_ExamDetail_OptionsInfo();
                            optionInfo.TID = Guid.NewGuid();
                            optionInfo.DetailID = examInfo.TID.ToString();
                            optionInfo.OriginalOptionID = d["TID"].ToString();
                            optionInfo.OptionText = d["TextOption"].ToString();
                            optionInfo.OptionImg = d["ImgOption"].ToString();
                            optionInfo.OptionAudio = d["AudioOption"].ToString();
                            optionInfo.Code = count.ToString();
                            optionInfo.sort = count;
                            OptionList.Add(optionInfo);
                            count++;
                        }
                    }
                    else
                    {
                        // Other option questions are shuffled, and the answer becomes the new
                        // 1-based position of the option whose OptionCode equals the source
                        // answer. For example, with source answer 'B' and shuffled order C, B, A,
                        // the stored answer is '2'. If no OptionCode matches, the source answer is
                        // kept.
                        newList = newList.OrderBy(item => Guid.NewGuid()).ToList();

                        int count = 1;
                        foreach (DataRow d in newList)
                        {
                            if (d["OptionCode"].ToString() == sAnswer_Temp)
                            {
                                sAnswer = count.ToString();
                            }
                            optionInfo = new TS72_02_ExamDetail_OptionsInfo();
                            optionInfo.TID = Guid.NewGuid();
                            optionInfo.DetailID = examInfo.TID.ToString();
                            optionInfo.OriginalOptionID = d["TID"].ToString();
                            optionInfo.OptionText = d["TextOption"].ToString();
                            optionInfo.OptionImg = d["ImgOption"].ToString();
                            optionInfo.OptionAudio = d["AudioOption"].ToString();
                            // Code and sort both carry the new position, so the remapped answer
                            // refers to Code.
                            optionInfo.Code = count.ToString();
                            optionInfo.sort = count;
                            OptionList.Add(optionInfo);
                            count++;
                        }
                    }
                   
                }
                //左右图片组（连线）
                TS72_03_ExamDetail_LineImgsInfo lineImgs = new TS72_03_ExamDetail_LineImgsInfo();
                List<TS72_03_ExamDetail_LineImgsInfo> lineList = new List<TS72_03_ExamDetail_LineImgsInfo>();
                if(thirdTable.Rows.Count>0)
                {
                    List<DataRow> newListLeft = new List<DataRow>();
                    List<DataRow> newListRight = new List<DataRow>();
                    // Line-matching images are split by ImgType, and each side is shuffled on its
                    // own. This step runs after the option step, so when it yields pairs, its
                    // answer replaces any answer set there.
                    DataRow[] imgLeft = thirdTable.Select(" ImgType='left'");
                    DataRow[] imgRight = thirdTable.Select(" ImgType='right'");
                    foreach (DataRow d in imgLeft)
                    {
                        newListLeft.Add(d);
                    }
                    foreach (DataRow d in imgRight)
                    {
                        newListRight.Add(d);
                    }
                    newListLeft = newListLeft.OrderBy(item => Guid.NewGuid()).ToList();
                    newListRight = newListRight.OrderBy(item => Guid.NewGuid()).ToList();
                    string LTemp = "";
                    string RTemp = "";
                    string LTemp1 = "";
                    string RTemp2 = "";                  
                    sAnswer = "";
                    List<string> AnswerList = new List<string>();
                    //列出正确答案
                    if (!string.IsNullOrEmpty(sAnswer_Temp))
                    {
                        // The source answer is a ';'-separated list of 'Lx:Ry' pairs, where x and
                        // y are the images' original sort values. Parts without a ':' are skipped.
                        foreach (var s in sAnswer_Temp.Split(';'))
                        {
                            if (s.Split(':').Length > 1)
                            {
                                LTemp = s.Split(':')[0];
                                RTemp = s.Split(':')[1];
                                // Maps each original sort to its 1-based position in the shuffled
                                // list. For example, if the left list now holds sorts 2 then 1,
                                // source 'L1' becomes 'L2'.
                                for (int i = 1; i <= newListLeft.Count; i++)
                                {
                                    if ("L" + newListLeft[i - 1]["sort"].ToString() == LTemp)
                                    {
                                        LTemp1 = "L" + i;
                                    }
                                }
                                for (int a = 1; a <= newListRight.Count; a++)
                                {
                                    if ("R" + newListRight[a - 1]["sort"].ToString() == RTemp)
                                    {
                                        RTemp2 = "R" + a;
                                    }
                                }
                                AnswerList.Add(LTemp1 + ":" + RTemp2 + ";");
                            }
                        }
                        // The pairs are sorted as strings and joined, so 'L2:R2;' and 'L1:R1;'
                        // give 'L1:R1;L2:R2;', and the trailing ';' is then cut off.
                        AnswerList = AnswerList.OrderBy(o=>o).ToList();
                        foreach (var s in AnswerList)
                        {
                            sAnswer =sAnswer+ s;
                        }
                    }
                    // When no pair was produced, the source answer is stored unchanged.
                    if(sAnswer=="")
                    { 
                        sAnswer = sAnswer_Temp;
                    }
                    else
                    {
                        sAnswer = sAnswer.Substring(0, sAnswer.Length - 1);
                    }
                    
                    for (int i = 1; i <= newListLeft.Count; i++)
                    {
                        lineImgs = new TS72_03_ExamDetail_LineImgsInfo();
                        lineImgs.TID = Guid.NewGuid();
                        lineImgs.DetailID = examInfo.TID.ToString();
                        lineImgs.OriginalImgID = newListLeft[i-1]["TID"].ToString();
                        lineImgs.ImgType = newListLeft[i-1]["ImgType"].ToString();
                        lineImgs.ImgUrl = newListLeft[i-1]["ImgUrl"].ToString();
                        // sort holds the new position on each side, so 'L2' in the answer means
                        // the left image with sort 2.
                        lineImgs.sort = i;
                        lineList.Add(lineImgs);
                    }
                    for (int a = 1; a <= newListRight.Count; a++)
                    {
                        lineImgs = new TS72_03_ExamDetail_LineImgsInfo();
                        lineImgs.TID = Guid.NewGuid();
                        lineImgs.DetailID = examInfo.TID.ToString();
                        lineImgs.OriginalImgID = newListRight[a-1]["TID"].ToString();
                        lineImgs.ImgType = newListRight[a-1]["ImgType"].ToString();
                        lineImgs.ImgUrl = newListRight[a-1]["ImgUrl"].ToString();
                        lineImgs.sort = a;
                        lineList.Add(lineImgs);                        
                    }
                }
                examInfo.Answer = sAnswer.ToString();
                //语音
                TS72_04_ExamDetail_WordAudioInfo WordAudioInfo = new TS72_04_ExamDetail_WordAudioInfo();
                List<TS72_04_ExamDetail_WordAudioInfo> WordList = new List<TS72_04_ExamDetail_WordAudioInfo>();
                foreach (DataRow d in fourthTable.Rows)
                {
                    WordAudioInfo = new TS72_04_ExamDetail_WordAudioInfo();
                    WordAudioInfo.TID = Guid.NewGuid();
                    WordAudioInfo.DetailID = examInfo.TID.ToString();
                    WordAudioInfo.AudioUrl = d["AudioUrl"].ToString();
                    // Word audio rows are copied in source order with their original sort values;
                    // they are not shuffled.
                    WordAudioInfo.sort = Convert.ToInt32(d["sort"]);
                    WordList.Add(WordAudioInfo);                    
                }
                // The detail is inserted first and its child rows after it, all on the caller's
                // transaction, so the caller decides whether to commit or roll back every exam at
                // once.
                ts72.Create(examInfo, transaction);
                TS72_02_ExamDetail_OptionsDAO ts72_2 = new TS72_02_ExamDetail_OptionsDAO(CurrentUserInfo);
                TS72_03_ExamDetail_LineImgsDAO ts72_3 = new TS72_03_ExamDetail_LineImgsDAO(CurrentUserInfo);
                TS72_04_ExamDetail_WordAudioDAO ts72_4 = new TS72_04_ExamDetail_WordAudioDAO(CurrentUserInfo);
                foreach (TS72_02_ExamDetail_OptionsInfo op in OptionList)
                {
                    ts72_2.Create(op, transaction);
                }
                foreach (TS72_03_ExamDetail_LineImgsInfo li in lineList)
                {
                    ts72_3.Create(li, transaction);
                }
                foreach (TS72_04_ExamDetail_WordAudioInfo wd in WordList)
                {
                    ts72_4.Create(wd, transaction);
                }
            }
            return QsListID;
        }
    }
}
