# Module map of the stand-in platform kit 1.1.0.160 PRO: display name => module file
%ModToFilePath = (
    'AlarmClock (326)' => 'apps\alarmclock\alarmclock.mif',
    'Calculator (327)' => 'apps\calculator\calculator.mif',
    'Contacts (328)' => 'apps\contacts\contacts.mif',
);

%TestCaseToFilePath = (
    'AlarmClock Tests (1326)' => 'tests\alarmclock\alarmclocktests.mif',
    'Calculator Tests (1327)' => 'tests\calculator\calculatortests.mif',
);

1;
